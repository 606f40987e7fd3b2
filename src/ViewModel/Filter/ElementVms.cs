/*
 * Builds a tree of view models for choosing Revit element types and rooms: a category groups
 * SubCategoryVm and FamilyVm children, a family groups TypeVm entries, and rooms are leaves. A
 * search string is pushed down with EvalFilter. Each level evaluates its children first, then
 * works out whether a descendant matches, whether its own name matches, and whether it stays
 * visible. Each container exposes a default collection view sorted by Name and filtered on
 * IsVisible, which must be refreshed after children change. EnsureSelection sets IsSelected on
 * every leaf according to membership in a given set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using sydeTro.RevitPlugin.MVVM;

namespace sydeTro.RevitPlugin.ViewModel.Filter
{
  /// <summary>
  /// Top-level node for one Revit category. Its children are built once in the constructor and are
  /// never added or removed afterwards.
  /// </summary>
  internal class CategoryVm : Observable, IFilterEvaluator, ISelectableItemContainer
  {
    private string                               name;
    private ICollectionView roSubTypes;
    private ObservableCollection<IFilterEvaluator> subtypes          = new ObservableCollection<IFilterEvaluator>();
    private bool                                   isFilterTarget;
    /// <summary>
    /// Passed unchanged to every child; this class never calls it itself.
    /// </summary>
    private Func<ElementType, bool>                remoteFilter;
    private Category                               category;
    private bool                                   isVisible;
    private bool                                   containsFilterTargets;

    private static CultureInfo fr_fr = new CultureInfo("fr-fr");

    /// <summary>
    /// Expects at least one element, because First() throws on an empty sequence. All elements are
    /// assumed to share the same top-level category, since only the first one decides it.
    /// </summary>
    public CategoryVm( IEnumerable<ElementType> elements, Func<Autodesk.Revit.DB.ElementType, bool> remoteFilter )
    {
      this.remoteFilter = remoteFilter;
      var elementType = elements.First();
      // A type in a subcategory resolves to its parent, so the node always represents the
      // top-level category. For example, a type in a subcategory of Walls yields Walls.
      category = ( elementType.Category.Parent == null ? elementType.Category : elementType.Category.Parent );
      name     = Category.Name;

      // Types in a subcategory are grouped by subcategory id; types directly in the category
      // are grouped by family name.
      var subs = elements.Where(X => X.Category.Parent != null).GroupBy(X => X.Category.Id.IntegerValue)
                         .Select(X => new SubCategoryVm(X.ToList(), remoteFilter));        
      // Types sitting directly in the category are grouped by family name. Two types of family
      // "Basic Wall" therefore become one FamilyVm holding both.
      var fams = elements.Where(X => X.Category.Parent == null).GroupBy(X => X.FamilyName)
                         .Select(X => new FamilyVm(X.Key, X.ToList(), remoteFilter));        

      // Subcategory nodes come first and family nodes after them. This order does not matter for
      // display, because the view sorts everything by Name.
      this.subtypes = new ObservableCollection<IFilterEvaluator>(subs.OfType<IFilterEvaluator>().Concat(fams.OfType<IFilterEvaluator>()).ToList());
      this.remoteFilter = remoteFilter;

      isFilterTarget    = false;
      // The default view wraps the same collection, so its sort and filter apply to whatever UI
      // binds to SubResults.
      roSubTypes        = CollectionViewSource.GetDefaultView(subtypes);
      roSubTypes.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
      // Only children whose IsVisible is true pass. The view re-applies the predicate only on
      // Refresh, which is why every filter pass ends with a Refresh.
      roSubTypes.Filter = X => (X as IFilterEvaluator).IsVisible;
    }

    #region VMProperties

    public Category Category => category;
    public ICollectionView SubResults => roSubTypes;
    public string Name => name;
    public bool IsFiltersTarget
    {
      get => isFilterTarget;
      private set
      {
        if( isFilterTarget == value ) return;
        this.OnPropertyChanging(() => IsFiltersTarget);
        isFilterTarget = value;
        this.OnPropertyChanged(() => IsFiltersTarget);
      }
    }

    /// <summary>
    /// Starts false and is set only by EvalFilter or EnsureVisible. Unlike the other setters, it
    /// raises change notifications even when the value does not change.
    /// </summary>
    public bool IsVisible
    {
      get => isVisible;
      private set
      {
        this.OnPropertyChanging(() => IsVisible);
        isVisible = value;
        this.OnPropertyChanged(() => IsVisible);
      }
    }

    public bool ContainsFilterTargets
    {
      get => containsFilterTargets;
      private set
      {
        if( containsFilterTargets == value ) return;
        this.OnPropertyChanging(() => ContainsFilterTargets);
        containsFilterTargets = value;
        this.OnPropertyChanged(() => ContainsFilterTargets);
      }
    }
    #endregion

    #region VMMethods

      public void ReEvaluateRemoteFilter()
      {
        subtypes.ToList().ForEach( X => X.ReEvaluateRemoteFilter() );
      }

      /// <summary>
      /// Children must be evaluated before the aggregation below reads their IsFiltersTarget and
      /// ContainsFilterTargets flags.
      /// </summary>
      public void EvalFilter(string filter)
    {
      this.subtypes.ToList().ForEach(X => X.EvalFilter(filter));
      this.ContainsFilterTargets = this.subtypes.Any(Z => Z.IsFiltersTarget || Z.ContainsFilterTargets);
      roSubTypes.Refresh();
      // The node is visible while at least one child survives the view's IsVisible filter.
      IsVisible = !roSubTypes.IsEmpty;

      // An empty or whitespace filter clears the match flag, and visibility stays as derived from
      // the children.
      if( string.IsNullOrWhiteSpace(filter) )
      {
        IsFiltersTarget = false;
      } else
      {
        // The category name is matched as a case-insensitive ordinal substring. For example,
        // filter "oor" matches "Doors".
        IsFiltersTarget = !string.IsNullOrWhiteSpace(filter) && !( name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0 );
        // A non-empty filter hides the node when neither it nor any descendant matches, even if
        // some children still report themselves visible.
        if( !string.IsNullOrEmpty(filter) && !ContainsFilterTargets && !IsFiltersTarget ) IsVisible = false;

        // When the category name itself matches, EnsureVisible is run so the children and the node
        // are re-shown despite not matching on their own.
        if( isFilterTarget ) subtypes.ToList().ForEach(X => this.EnsureVisible());
      }
    }

    /// <summary>
    /// Delegates to each child, then recomputes visibility from the refreshed view.
    /// </summary>
    public void EnsureVisible()
    {
      this.subtypes.ToList().ForEach(X => X.EnsureVisible());
      roSubTypes.Refresh();
      IsVisible = !roSubTypes.IsEmpty;
    }

    /// <summary>
    /// Only items reachable through currently visible children are returned, because the filtered
    /// view is used rather than the full list.
    /// </summary>
    public IEnumerable<ISelectableItem> SelectableItems => SubResults.OfType<ISelectableItemContainer>().SelectMany( X => X.SelectableItems );

    /// <summary>
    /// Works on all subtypes, visible or not. Each leaf ends up selected exactly when it appears in
    /// items, by default equality. Leaves not in items are deselected, and duplicates in items have
    /// no extra effect.
    /// </summary>
    public void EnsureSelection( IEnumerable<ISelectableItem> items )
    {
      // Left outer join: a leaf with no match gets a null partner from DefaultIfEmpty, and that
      // null becomes IsSelected = false.
      subtypes.OfType<ISelectableItemContainer>().SelectMany(X => X.SelectableItems).GroupJoin(items, a => a, b => b, (a, tmp) => new {a, tmp})
              .SelectMany( a => a.tmp.DefaultIfEmpty(), (a, c) => new {a.a, c} )
              .ToList().ForEach(X =>  X.a.IsSelected = X.c!=null );
    }

    #endregion

  }

  /// <summary>
  /// Groups the TypeVm entries of one family. The filtering and visibility rules are the same as
  /// CategoryVm, one level lower.
  /// </summary>
  internal class FamilyVm : Observable, IFilterEvaluator, ISelectableItemContainer
  {
    private string             familyName;
    private ICollectionView roSubTypes;
    private ObservableCollection<TypeVm> types      = new ObservableCollection<TypeVm>();
    private bool           isFilterTarget;
    private Func<ElementType, bool>      remoteFilter;

    private bool isVisible;
    private bool containsFilterTargets;

    private static CultureInfo fr_fr = new CultureInfo("fr-fr");

    public FamilyVm( string familyName, IEnumerable<ElementType> elements, Func<Autodesk.Revit.DB.ElementType, bool> remoteFilter )
    {
      this.remoteFilter = remoteFilter;
      this.familyName     = familyName;

      // One TypeVm per element, in input order. The view below imposes the displayed order by
      // Name.
      types             = new ObservableCollection<TypeVm>( elements.Select(X => new TypeVm(X, remoteFilter)) );
      this.remoteFilter = remoteFilter;
      roSubTypes        = CollectionViewSource.GetDefaultView(types);
      roSubTypes.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
      roSubTypes.Filter = X => (X as IFilterEvaluator).IsVisible;
      isFilterTarget    = false;
    }

    #region VMProperties

    public string Name => familyName;
    public ICollectionView SubResults => roSubTypes;
    public bool   IsFiltersTarget
    {
      get => isFilterTarget;
      private set
      {
        if( isFilterTarget == value ) return;
        this.OnPropertyChanging(() => IsFiltersTarget);
        isFilterTarget = value;
        this.OnPropertyChanged(() => IsFiltersTarget);
      }
    }

    public bool IsVisible
    {
      get => isVisible;
      private set
      {
        this.OnPropertyChanging(() => IsVisible);
        isVisible = value;
        this.OnPropertyChanged(() => IsVisible);
      }
    }

    public bool ContainsFilterTargets
    {
      get => containsFilterTargets;
      private set
      {
        if( containsFilterTargets == value ) return;
        this.OnPropertyChanging(() => ContainsFilterTargets);
        containsFilterTargets = value;
        this.OnPropertyChanged(() => ContainsFilterTargets);
      }
    }
    #endregion

    #region VMMethods

    public void ReEvaluateRemoteFilter()
    {
      types.ToList().ForEach( X => X.ReEvaluateRemoteFilter() );
    }

    public void EvalFilter(string filter)
    {
      this.types.ToList().ForEach(X => X.EvalFilter(filter));

      // Must run after the children's EvalFilter, since it reads the flags that call sets.
      this.ContainsFilterTargets = this.types.Any(Z => Z.IsFiltersTarget || Z.ContainsFilterTargets);
      roSubTypes.Refresh();
      IsVisible = !roSubTypes.IsEmpty;

      if( string.IsNullOrWhiteSpace(filter) )
      {
        IsFiltersTarget = false;
      } else
      {
        // The family name is matched as a case-insensitive ordinal substring. A null family name
        // would throw here once a non-blank filter is given.
        IsFiltersTarget = !string.IsNullOrWhiteSpace(filter) && !( familyName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0 );
        if( !string.IsNullOrEmpty(filter) && !ContainsFilterTargets && !IsFiltersTarget ) IsVisible = false;

        // A family whose name matches re-shows all of its types through EnsureVisible.
        if( isFilterTarget ) types.ToList().ForEach(X => this.EnsureVisible());
      }
    }
    public void EnsureVisible()
    {
      types.ToList().ForEach( X => X.EnsureVisible() );
      roSubTypes.Refresh();
      IsVisible = !roSubTypes.IsEmpty;
    }

    /// <summary>
    /// Returns the visible, name-sorted types that implement ISelectableItem.
    /// </summary>
    public IEnumerable<ISelectableItem> SelectableItems => SubResults.OfType<ISelectableItem>();

    /// <summary>
    /// Every type that is ISelectableItem is set selected exactly when it appears in items,
    /// regardless of visibility.
    /// </summary>
    public void EnsureSelection( IEnumerable<ISelectableItem> items )
    {
      types.OfType<ISelectableItem>().GroupJoin(items, a => a, b => b, (a, tmp) => new {a, tmp})
              .SelectMany( a => a.tmp.DefaultIfEmpty(), (a, c) => new {a.a, c} )
              .ToList().ForEach(X =>  X.a.IsSelected = X.c!=null );
    }
    
    #endregion

  }

  /// <summary>
  /// Leaf node for a single room. It has no children, so SubResults is null and
  /// ContainsFilterTargets is always false.
  /// </summary>
  internal class RoomVm : Observable, IFilterEvaluator, ISelectableItem
  {
    private Autodesk.Revit.DB.Architecture.Room roomElement;

    private bool isSelected;
    private bool isFilterTarget;

    private string title;
    private string function;
    private bool   isVisible;

    private static CultureInfo fr_fr = new CultureInfo("fr-fr");

    public RoomVm(Autodesk.Revit.DB.Architecture.Room element)
    {
      this.roomElement = element;

      //#569
      var param = element.get_Parameter(BuiltInParameter.ROOM_DEPARTMENT );
      // The department parameter may be absent, in which case function stays null.
      if( param != null ) function = param.AsString();

      // Rooms start visible, unlike the container nodes, which start hidden until evaluated.
      isVisible = true;
      title     = element.Name;
    }

    #region VMProperties

    public Autodesk.Revit.DB.Architecture.Room Element => roomElement;

    public bool IsSelected
    {
      get => isSelected;
      set
      {
        if( isSelected == value ) return;
        this.OnPropertyChanging(() => IsSelected);
        isSelected = value;
        this.OnPropertyChanged(() => IsSelected);
      }
    }

    public bool IsFiltersTarget
    {
      get => isFilterTarget;
      private set
      {
        if( isFilterTarget == value ) return;
        this.OnPropertyChanging(() => IsFiltersTarget);
        isFilterTarget = value;
        this.OnPropertyChanged(() => IsFiltersTarget);
      }
    }

    public string Name => title;

    public bool IsVisible
    {
      get => isVisible;
      set
      {
        if( isVisible == value ) return;
        this.OnPropertyChanging(() => IsVisible);
        isVisible = value;
        this.OnPropertyChanged(() => IsVisible);
      }
    }

    public ICollectionView SubResults => null;
    public bool            ContainsFilterTargets => false;

    public void ReEvaluateRemoteFilter()
    {

    }
    #endregion
    #region VMMethods

    /// <summary>
    /// Matching is a culture-aware, case-insensitive substring search on the room name using French
    /// comparison rules.
    /// </summary>
    public void EvalFilter(string filter)
    {
      IsFiltersTarget = !string.IsNullOrWhiteSpace(filter) && !( fr_fr.CompareInfo.IndexOf(roomElement.Name, filter, CompareOptions.IgnoreCase) == -1 );
      // Only a null or empty filter restores visibility. A whitespace-only filter such as " " is
      // not a match, so the room is hidden.
      if( !string.IsNullOrEmpty(filter) ) IsVisible = IsFiltersTarget;
      else IsVisible = true;
    }
    public void EnsureVisible()
    {
    }
    #endregion

  }
}
