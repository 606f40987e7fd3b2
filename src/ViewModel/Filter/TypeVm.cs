/*
 * Acts as a leaf node for a single ElementType in the type filter tree. Its visibility is set by
 * the remote filter in ReEvaluateRemoteFilter and cached, so EnsureVisible can restore that
 * result. EvalFilter marks it as a match only while it is visible and its name contains the search
 * text. IsVisible raises no change notification.
 */
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.MVVM;
using System;
using System.ComponentModel;
using System.Globalization;

namespace sydeTro.RevitPlugin.ViewModel.Filter
{
    //------------------------------------------------------
    internal class TypeVm : Observable, IFilterEvaluator, ISelectableItem
    {
        //------------------------------------------------------
        private static CultureInfo fr_fr = new CultureInfo("fr-fr");

        //------------------------------------------------------
        private bool isSelected;
        private ElementType element;
        private bool isFilterTarget;
        private bool isVisible;
        private Func<ElementType, bool> remoteFilter;
        private bool remoteVisibility;

        //------------------------------------------------------
        public TypeVm(ElementType element, Func<ElementType, bool> remoteFilter)
        {
            this.remoteFilter = remoteFilter;
            this.element = element;
            // isVisible starts false, so until ReEvaluateRemoteFilter runs, EvalFilter never marks
            // this type as a match.
            isFilterTarget = false;
        }

        //------------------------------------------------------
        public ElementType ElementType { get { return element; } }
        public string Name => element.Name;
        public bool IsVisible
        {
            get { return isVisible; }
            private set { isVisible = value; }
        }
        public bool IsFiltersTarget
        {
            get { return isFilterTarget; }
            private set { if (isFilterTarget == value) return; this.OnPropertyChanging(() => IsFiltersTarget); isFilterTarget = value; this.OnPropertyChanged(() => IsFiltersTarget); }
        }
        /// <summary>
        /// As a leaf it has no children, so it never contains targets and has no sub-view.
        /// </summary>
        public bool ContainsFilterTargets => false;
        public ICollectionView SubResults => null;

        //------------------------------------------------------
        public void ReEvaluateRemoteFilter()
        {
            // The remote filter is invoked again on every call, and its result is kept for
            // EnsureVisible.
            IsVisible = remoteFilter(element);
            remoteVisibility = IsVisible;
        }

        //------------------------------------------------------
        public void EvalFilter(string filter)
        {
            // For example, name "Door 90" with filter "door" is a match only if the type passed
            // the remote filter.
            IsFiltersTarget = IsVisible &&
                              !string.IsNullOrWhiteSpace(filter) &&
                              !(element.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0);
        }

        //------------------------------------------------------
        public void EnsureVisible()
        {
            // This restores the last remote filter result rather than forcing the type visible.
            IsVisible = remoteVisibility;
        }

        //------------------------------------------------------
        public bool IsSelected
        {
            get { return isSelected; }
            set { if (isSelected == value) return; this.OnPropertyChanging(() => IsSelected); isSelected = value; this.OnPropertyChanged(() => IsSelected); }
        }
    }
}
