/*
 * Acts as a category node in a type filter tree, grouping element types of one category by family
 * name into FamilyVm children. EvalFilter pushes the search text down to the children first. It
 * then reads their results to set its own match and visibility flags, and exposes the visible
 * children through a sorted, filtered view. ReEvaluateRemoteFilter and EnsureVisible forward to
 * the children. The selection members flatten the children's selectable items. TypeFilterGenerator
 * groups types by top-level category and builds one CategoryVm per group.
 */
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace sydeTro.RevitPlugin.ViewModel.Filter
{
    //------------------------------------------------------
    internal class SubCategoryVm : Observable, IFilterEvaluator, ISelectableItemContainer
    {
        //------------------------------------------------------
        private static CultureInfo fr_fr = new CultureInfo("fr-fr");

        private string name;
        private ObservableCollection<IFilterEvaluator> subtypes = new ObservableCollection<IFilterEvaluator>();
        private ICollectionView roSubTypes;
        private bool isFilterTarget;
        private Func<ElementType, bool> remoteFilter;
        private Category category;
        private bool isVisible;
        private bool containsFilterTargets;

        //------------------------------------------------------
        public SubCategoryVm(IEnumerable<ElementType> elements, Func<ElementType, bool> remoteFilter)
        {
            this.remoteFilter = remoteFilter;

            // The sequence must not be empty, and the first element's category is taken as the
            // category of the whole group.
            category = elements.First().Category;
            name = category.Name;
            // One FamilyVm is created per distinct FamilyName, each receiving the same remote
            // filter.
            subtypes = new ObservableCollection<IFilterEvaluator>(elements.GroupBy(X => X.FamilyName)
                                                                          .Select(X => new FamilyVm(X.Key, X.ToList(), remoteFilter)));
            this.remoteFilter = remoteFilter;
            isFilterTarget = false;

            // The default view for the collection is sorted by Name and shows only children whose
            // IsVisible is true.
            roSubTypes = CollectionViewSource.GetDefaultView(subtypes);
            roSubTypes.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            roSubTypes.Filter = X => (X as IFilterEvaluator).IsVisible;
        }

        //------------------------------------------------------
        public Category Category { get { return category; } }

        //------------------------------------------------------
        public ICollectionView SubResults => roSubTypes;

        //------------------------------------------------------
        public string Name => name;
        public bool IsFiltersTarget
        {
            get { return isFilterTarget; }
            private set { if (isFilterTarget == value) return; this.OnPropertyChanging(() => IsFiltersTarget); isFilterTarget = value; this.OnPropertyChanged(() => IsFiltersTarget); }
        }
        public bool IsVisible
        {
            get { return isVisible; }
            // Unlike the other setters, this raises notifications even when the value is
            // unchanged.
            private set { this.OnPropertyChanging(() => IsVisible); isVisible = value; this.OnPropertyChanged(() => IsVisible); }
        }
        public bool ContainsFilterTargets
        {
            get { return containsFilterTargets; }
            private set { if (containsFilterTargets == value) return; this.OnPropertyChanging(() => ContainsFilterTargets); containsFilterTargets = value; this.OnPropertyChanged(() => ContainsFilterTargets); }
        }

        //------------------------------------------------------
        public void ReEvaluateRemoteFilter()
        {
            subtypes.ToList().ForEach(X => X.ReEvaluateRemoteFilter());
        }

        //------------------------------------------------------
        public void EvalFilter(string filter)
        {
            // Children are evaluated first because ContainsFilterTargets and the view's filter
            // read their updated state.
            subtypes.ToList().ForEach(X => X.EvalFilter(filter));
            ContainsFilterTargets = subtypes.Any(Z => Z.IsFiltersTarget || Z.ContainsFilterTargets);

            roSubTypes.Refresh();
            // Refresh reapplies the visibility filter, so the category is visible while at least
            // one child is visible.
            IsVisible = !roSubTypes.IsEmpty;

            // A blank filter clears the match flag but keeps the visibility derived from the
            // children.
            if (string.IsNullOrWhiteSpace(filter))
                IsFiltersTarget = false;
            else
            {
                // The category's own name is a match when it contains the filter, ignoring case.
                // For example, filter "door" matches "Doors".
                IsFiltersTarget = !string.IsNullOrWhiteSpace(filter) &&
                                   !(name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0);

                // When neither the category nor any descendant matches, it is hidden even if some
                // children are still visible.
                if (!string.IsNullOrEmpty(filter) &&
                    !ContainsFilterTargets &&
                    !IsFiltersTarget)
                    IsVisible = false;

                // When the category name matches, its children are made visible again so its whole
                // contents show under the match.
                if (isFilterTarget)
                    subtypes.ToList().ForEach(X => EnsureVisible());
            }
        }

        //------------------------------------------------------
        public void EnsureVisible()
        {
            // Children restore their visibility before the view is refreshed and the category's
            // visibility is recomputed.
            subtypes.ToList().ForEach(X => X.EnsureVisible());

            roSubTypes.Refresh();
            IsVisible = !roSubTypes.IsEmpty;
        }

        //------------------------------------------------------
        public IEnumerable<ISelectableItem> SelectableItems => this.SubResults.OfType<ISelectableItemContainer>().SelectMany(X => X.SelectableItems);
        /// <summary>
        /// This uses a left outer join over all children, including hidden ones, unlike
        /// SelectableItems, which reads the filtered view. Each item is selected exactly when it
        /// appears in the given set, and every other item is deselected.
        /// </summary>
        public void EnsureSelection(IEnumerable<ISelectableItem> items)
        {
            (from a in subtypes.OfType<ISelectableItemContainer>().SelectMany(X => X.SelectableItems)
             join b in items on a equals b into tmp
             from c in tmp.DefaultIfEmpty()
             select new { EX = a, SEL = c }).ToList().ForEach(X => X.EX.IsSelected = X.SEL != null);
        }
    }

    //------------------------------------------------------
    static class TypeFilterGenerator
    {
        /// <summary>
        /// Types whose category has a parent are grouped under the parent's id, so subcategories
        /// merge into one CategoryVm with their parent.
        /// </summary>
        public static IEnumerable<IFilterEvaluator> GenerateFilter(IEnumerable<ElementType> types, Func<ElementType, bool> remoteFilter)
        {
            return types.GroupBy(X => X.Category.Parent == null ? X.Category.Id.IntegerValue : X.Category.Parent.Id.IntegerValue).
                         Select(X => new CategoryVm(X.ToList(), remoteFilter));
        }
    }
}
