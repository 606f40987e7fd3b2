/*
 * Base for the panel view models. It holds a change-notifying title and a close command that
 * raises CloseRequested, which an owner such as MainViewModel handles to remove the panel.
 */
using sydeTro.RevitPlugin.MVVM;
using System;
using System.Windows.Input;

namespace sydeTro.RevitPlugin.ViewModel
{
    class ViewModelBase : Observable
    {
        #region Fields
        private string title;

        private RelayCommand commandClose;
        #endregion Fields

        public ViewModelBase(string title)
        {
            this.title = title;
        }

        public event EventHandler CloseRequested;
        protected virtual void OnCloseRequested()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            var temp = CloseRequested;
            if (temp != null)
            {
                temp(this, new EventArgs());
            }
        }

        #region Binding
        public String Title
        {
            get
            {
                return this.title;
            }
            protected set
            {
                if (string.Equals(this.title, value)) return;
                OnPropertyChanging(() => this.Title);
                this.title = value;
                OnPropertyChanged(() => this.Title);
            }
        }
        public ICommand CommandClose =>
            this.commandClose ?? (this.commandClose = new RelayCommand(
                X => this.OnCloseRequested(),
                X => true));
        #endregion
    }
}
