using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace sydeTro.RevitPlugin.MVVM
{
    /// <summary>
    /// This class implements the interfaces need for an OBSERVABLE object, ie one that
    /// raises the property changed event whenever a property is set. The UI can then be
    /// bound to instances of this classes properties and always get the latest data.
    ///
    /// Use; you must explicitly call the OnPropertyChanged() method whenever a property
    /// is set
    /// </summary>
    internal class Observable : INotifyPropertyChanged, INotifyPropertyChanging
    {
        [Description("Raised when property is changed")]
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [Description("Raised when property is about to change")]
        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;

        #region Methods for PropertyChanged event

        /// <summary>
        /// Raises the PropertyChanged event for the given property name
        /// </summary>
        /// <param name="property"></param>
        protected virtual void OnPropertyChanged(string property)
        {
            // BeforePropertyChangedEvent runs before subscribers are notified, so a subclass can
            // update dependent state first. A null or empty name is passed through, which WPF
            // bindings read as "all properties changed".
            this.BeforePropertyChangedEvent(property);
            // Copying the handler to a local keeps an unsubscribe made between the check and the
            // call from causing a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// A null argument object is rejected, but a null PropertyName inside it is not.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("PropertyChangedEventArgs e");
            this.BeforePropertyChangedEvent(e.PropertyName);
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Expression based validation for property names avoids test and run issues
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyExpression"></param>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Accepts only a plain member access on a constant owner. For example, () => Title
            // inside the class captures this as a constant and raises "Title". A nested path such
            // as () => a.b.C throws, because its inner expression is a member access.
            var myProperty = propertyExpression.Body as MemberExpression;
            if (myProperty == null)
                throw new ArgumentException("'propertyExpression' should be a member expression");

            var myObject = myProperty.Expression as ConstantExpression;
            if (myObject == null)
                throw new ArgumentException("'propertyExpression' body should be a constant expression");

            OnPropertyChanged(myProperty.Member.Name);
        }

        #endregion Methods for PropertyChanged event

        #region methods for PropertyChanging Event

        /// <summary>
        /// Unlike OnPropertyChanged(string), a null or empty name throws here, and both cases raise
        /// ArgumentNullException.
        /// </summary>
        protected virtual void OnPropertyChanging(string property)
        {
            if (string.IsNullOrEmpty(property))
                throw new ArgumentNullException("property");
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        /// <summary>
        /// This overload neither checks the name nor calls BeforePropertyChangedEvent.
        /// </summary>
        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("PropertyChangingEventArgs e");
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Expression based variant of OnPropertyChanging
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyExpression"></param>
        protected virtual void OnPropertyChanging<T>(Expression<Func<T>> propertyExpression)
        {
            var myProperty = propertyExpression.Body as MemberExpression;
            if (myProperty == null)
                throw new ArgumentException("'propertyExpression' should be a member expression");

            var myObject = myProperty.Expression as ConstantExpression;
            if (myObject == null)
                throw new ArgumentException("'propertyExpression' body should be a constant expression");

            OnPropertyChanging(myProperty.Member.Name);
        }

        #endregion methods for PropertyChanging Event

        #region Private Methods

        /// <summary>
        /// Looks up the given property name on the instance
        /// </summary>
        /// <param name="property"></param>
        [Conditional("DEBUG"), DebuggerStepThrough]
        protected void CheckForInvalidPropertyName(string property)
        {
            if (TypeDescriptor.GetProperties(this)[property] == null)
            {
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Empty hook that both OnPropertyChanged overloads, and so the expression variant as well,
        /// call before notifying.
        /// </summary>
        protected virtual void BeforePropertyChangedEvent(string property)
        {
        }

        #endregion Public Methods
    }
}
