/*
 * Lets the user pick one or more Revit element types and create copies of them populated from an
 * entity. A background task queues a function through the external event manager, which runs it
 * with the Revit application. The task waits for the function to finish and then fills the
 * candidate list on the captured UI context. The candidate list is exposed as a collection view
 * that is sorted by name and shows only items whose IsVisible is true. Toggling items changes the
 * selected types, which refreshes the prompt message. The create command queues one transaction
 * that generates a type for each selected element and then closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

using sydeTro.RevitPlugin.MVVM;
using System.Xml.Serialization;

using System.Windows.Controls;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.ViewModel.Filter;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace sydeTro.RevitPlugin.ViewModel
{
  internal class EntityViewModel : ViewModelBase
  {

    public EntityViewModel(Entity entity)
      : base(string.Format("{0}", entity.Name))
    {
      this.entity = entity;
      this.eventManager = ServiceLocator.Instance.Resolve<IExternalEventManager>();

      this.categories = ClassificationAndTypeTranslator.TranslateToCategory(entity.Odthx.classes);

      // The context is captured before the loading task starts, because the task marshals results
      // back through it.
      syncContext = SynchronizationContext.Current;


      // Loading runs off the calling thread because it blocks until Revit has executed the queued
      // function.
      Task.Factory.StartNew(() =>
      {
        try
        {
          this.LoadAvailableTypes();
        }
        catch (Exception Ex)
        {
          MessageBox.Show("Error : " + Ex.Message);
        }
      });

      // This value is fixed at construction and is not recounted later.
      layerCount = this.entity.ReferedEntities.Count();

      SelectedDetailEntity = entity;
      selectedTypes.CollectionChanged += (s, e) => HandleTypeSelected();

      // The view wraps the candidate collection directly, so items added later by
      // LoadAvailableTypes appear sorted and filtered without rebuilding the view.
      roAvailableTypesVm = new CollectionViewSource { Source = availableTypeVm }.View;
      roAvailableTypesVm.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
      roAvailableTypesVm.Filter = X => (X as IFilterEvaluator).IsVisible;
    }

    /// <summary>
    /// The function returns all element types with a category, excluding category id -2000700,
    /// ordered by category name. The UI context then turns these types into filter items, using
    /// StateFilter to decide which ones qualify.
    /// </summary>
    private void LoadAvailableTypes()
    {
      string catMessage = "";

      var fetchElementTypes = new QueueItemFunction<List<ElementType>>
      {
        FunctionToExecute = app =>
        {
          var elements = new List<ElementType>();
          var collector = new FilteredElementCollector(app.ActiveUIDocument.Document).OfClass(typeof(ElementType));
          var filteredcollector = collector.OfType<ElementType>().Where(X => X.Category!=null).Where(X => X.Category.Id.IntegerValue != -2000700).OrderBy(X => X.Category.Name).ToList();

          if (categories.Count() > 0)
          {
            // catMessage is written inside the Revit function and read only after Completed is
            // signalled, so it holds the category names by then. A category that the document
            // cannot resolve appears as its enum value.
            catMessage = string.Join(", ", categories.Select(X =>
            {
              var elemCat = Category.GetCategory(app.ActiveUIDocument.Document, X);
              if (elemCat == null) return X.ToString();

              return elemCat.Name;
            } ));
          }

          return filteredcollector.ToList();
        }
      };

      this.eventManager.EnqueueItem(fetchElementTypes);

      // The wait has no timeout, and ReThrowIfNeeded is called before Result is read.
      fetchElementTypes.Completed.WaitOne(-1);
      fetchElementTypes.ReThrowIfNeeded();

      // Send runs the update on the UI context and blocks this task until it finishes, because
      // observable collections bound to WPF must change on that thread.
      this.syncContext.Send((Z) =>
      {
        this.availableTypeVm.Clear();
        TypeFilterGenerator.GenerateFilter(fetchElementTypes.Result, X => this.StateFilter(X)).ToList().ForEach(X => this.availableTypeVm.Add(X));

        // An empty view leads to two different messages. With no categories, the user is pointed
        // to the "Voir tout" option. Otherwise, if no loaded category or subcategory item matches
        // one of the categories by integer id, the message lists the missing families from
        // catMessage.
        if (roAvailableTypesVm.IsEmpty)
        {
          if (categories.Count() == 0)
          {
            MessageBox.Show("Il n'existe pas de type disposant, Classification inconnue. Utilisez le bouton \"Voir tout\"", "Classification inconnue", MessageBoxButton.OK);
            return;
          }

          var types = this.availableTypeVm.OfType<sydeTro.RevitPlugin.ViewModel.Filter.CategoryVm>().Select(X => X.Category).
                                            Concat(
                                            this.availableTypeVm.OfType<sydeTro.RevitPlugin.ViewModel.Filter.SubCategoryVm>().Select(X => X.Category))
                                            .Join
                                            (categories, a => a.Id.IntegerValue, b => (int)b, (a, b) => a);

          if (types.Count() == 0)
          {
            MessageBox.Show($"Aucune famille '{catMessage}' n'est chargée dans le projet.", "Aucune famille ", MessageBoxButton.OK);
          }
        }

        // The remote filters are re-evaluated once the list is filled, and AvailableTypes is
        // announced so bindings refresh.
        this.HandleFilter(true);
        this.OnPropertyChanged(() => this.AvailableTypes);
      }, null);
    }

    private Entity entity;
    public Entity Entity => entity;

    /// <summary>
    /// Exposes the single entity as a sequence for bindings that expect a collection.
    /// </summary>
    public IEnumerable<Entity> Entities 
    { 
      get 
      { 
        yield return this.Entity;        
      }
    }

    private ObservableCollection<IFilterEvaluator> availableTypeVm = new ObservableCollection<IFilterEvaluator>();

    private Entity selectedDetailEntity = null;
    /// <summary>
    /// Each new value builds a fresh detail view model, including null, which yields the error
    /// page.
    /// </summary>
    public Entity SelectedDetailEntity { get { return selectedDetailEntity; } set { if (selectedDetailEntity == value) return; this.OnPropertyChanging(() => this.SelectedDetailEntity); selectedDetailEntity = value; this.SelectedDetailViewModel = new EntityDetailViewModel(value); this.OnPropertyChanged(() => this.SelectedDetailEntity); } }


    private SynchronizationContext syncContext = null;

    private EntityDetailViewModel selectedDetailViewModel;
    public EntityDetailViewModel SelectedDetailViewModel { get { return selectedDetailViewModel; } private set { if (selectedDetailViewModel == value) return; this.OnPropertyChanging(() => this.SelectedDetailViewModel); selectedDetailViewModel = value; this.OnPropertyChanged(() => this.SelectedDetailViewModel); } }

    private string message;
    public string Message { get { return message; } private set { if (string.Equals(message, value)) return; this.OnPropertyChanging(() => this.Message); message = value; this.OnPropertyChanged(() => this.Message); } }


    private string warning;
    /// <summary>
    /// Setting the warning also updates HaveWarning, so whitespace-only text counts as no warning.
    /// </summary>
    public string Warning { get { return warning; } private set { if (string.Equals(warning, value)) return; this.OnPropertyChanging(() => this.Warning); warning = value; this.HaveWarning = !string.IsNullOrWhiteSpace(warning); this.OnPropertyChanged(() => this.Warning); } }


    private bool haveWarning = false;
    public bool HaveWarning { get { return haveWarning; } private set { if (haveWarning == value) return; this.OnPropertyChanging(() => this.HaveWarning); haveWarning = value; this.OnPropertyChanged(() => this.HaveWarning); } }

    private bool noMatchingTypesFound = false;

    private ObservableCollection<ElementType> selectedTypes = new ObservableCollection<ElementType>();

    /// <summary>
    /// For example, selecting the types "Wall - A" and "Wall - B" gives a message naming both as
    /// "Wall - A,Wall - B". The warning is cleared when the entity has no referred entities.
    /// </summary>
    private void HandleTypeSelected()
    {
      if (selectedTypes.Count() == 0)
      {
        Message = "on doit selectioner une type";
        Warning = string.Empty;
      }
      else
      {
        Message = $"Ajouter l'entité '{entity.Name}' dans une copie de '{string.Join(",", selectedTypes.Select(X => string.Format("{0} - {1}", X.FamilyName, X.Name)))}'";

        if (entity.ReferedEntities.Count() > 0)
        {
        }
        else
          Warning = string.Empty;
      }
    }

    private bool voirTous = false;
    public bool ExtendOptions
    {
      get
      {
        return voirTous;
      }

      set
      {
        if (voirTous == value) return;
        this.OnPropertyChanging(() => this.ExtendOptions);
        voirTous = value;
        // StateFilter reads voirTous, so each item's remote filter is re-evaluated when the option
        // changes.
        this.HandleFilter(true);
        this.OnPropertyChanged(() => this.ExtendOptions);
      }
    }

    private string nameFilter = "";
    /// <summary>
    /// Changing the text does not refilter. CommandSearch applies it through HandleFilter(false).
    /// </summary>
    public string NameFilter { get { return nameFilter; } set { if (string.Equals(nameFilter, value)) return; this.OnPropertyChanging(() => this.NameFilter); nameFilter = value; this.OnPropertyChanged(() => this.NameFilter); } }

    /// <summary>
    /// The view filter is cleared while items update their visibility and is then restored.
    /// Assigning it again refreshes the view once after all items have changed.
    /// </summary>
    private void HandleFilter(bool reevaluateRemoteFiter)
    {
      var bkPredicate = roAvailableTypesVm.Filter;
      roAvailableTypesVm.Filter = null;

      if (reevaluateRemoteFiter)
        availableTypeVm.ToList().ForEach((X) => X.ReEvaluateRemoteFilter());

      availableTypeVm.ToList().ForEach((X) => X.EvalFilter(this.nameFilter));

      roAvailableTypesVm.Filter = bkPredicate;
    }

    private List<Autodesk.Revit.DB.BuiltInCategory> categories = null;
   
    /// <summary>
    /// With the extended option, any non-tag category that allows bound parameters qualifies.
    /// Otherwise the category must be among the entity's translated categories and allow bound
    /// parameters. An entity with referred entities also needs a host type that has a compound
    /// structure, while any other entity needs a non-tag category.
    /// </summary>
    private bool StateFilter(ElementType element)
    {
      if (this.voirTous)
      {
        if (element == null) return false;
        if (element.Category == null) return false;
        if (element.Category.IsTagCategory) return false;
        return element.Category.AllowsBoundParameters;
      }

      if (categories.Count() == 0) return false;
      if (element == null) return false;
      if (element.Category == null) return false;
      if (!element.Category.AllowsBoundParameters) return false;

      var builtInCategories = categories.Select(Y => (int)(Y)).ToList();
      if (!builtInCategories.Contains(element.Category.Id.IntegerValue)) return false;


      if (this.entity.ReferedEntities.Count() > 0)
      {
        if (element as HostObjAttributes == null)
          return false;

        var st = (element as HostObjAttributes).GetCompoundStructure();
        if (st == null) return false;

        return true;
      }

      return !element.Category.IsTagCategory;
    }


    private ICollectionView roAvailableTypesVm;
    public ICollectionView AvailableTypes { get { return roAvailableTypesVm; } }


    private int layerCount;
    public int LayerCount { get { return layerCount; } private set { if (this.layerCount == value) return; this.OnPropertyChanging(() => this.LayerCount); this.layerCount = value; this.OnPropertyChanged(() => this.LayerCount); } }

    private RelayCommand commandCreateFromSelectedType;
    /// <summary>
    /// The command can execute only while at least one type is selected.
    /// </summary>
    public ICommand CommandCreateFromSelectedType { get { return commandCreateFromSelectedType ?? (commandCreateFromSelectedType = new RelayCommand(X => this.CreateFromType(X), X => CanCreateFromType(X))); } }

    private bool CanCreateFromType(object x)
    {
      if (this.selectedTypes.Count() == 0) return false;
      return true;
    }

    private void CreateFromType(object x)
    {
      // The selection is copied before queueing, so toggles made before Revit runs the action do
      // not change the batch.
      var types = selectedTypes.ToList();

      QueueItemAction deferredAction = new QueueItemAction
      {
        ActionToExecute = (app) =>
        {
          // All selected types are generated inside one transaction, which is committed after the
          // loop. Each type reports its mapping errors and its success separately.
          using (Transaction t = new Transaction(app.ActiveUIDocument.Document, "Add Type sydeTro"))
          {
            t.Start();

            foreach (var element in types)
            {
              var result = Model.Types.TypeGenerator.GenerateType(this.entity, element, app);
              if (!string.IsNullOrWhiteSpace(result.Item2))
              {
                MessageBox.Show(result.Item2, "Mapping errors");
              }

              var newType = result.Item1;

              // Entities with referred entities also get their structure written into new host
              // types.
              if (entity.ReferedEntities.Count() > 0)
              {
                if (newType as HostObjAttributes != null)
                {
                  Model.Types.TypeGenerator.SetTypeStructure(newType as HostObjAttributes, this.entity, app);
                }
              }
              MessageBox.Show($"Le type \"{newType.Name}\" a été créé avec succès dans la bibliothèque Revit.", "Création réussie d'un nouveau type", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            t.Commit();

            // The close command is posted to the UI context asynchronously, after the commit.
            this.syncContext.Post((Z) =>
            {
              this.CommandClose.Execute(null);
            }, null);
          }
        }
      };

      this.eventManager.EnqueueItem(deferredAction);

      // This task only waits for the queued action so that its error can be shown. The command
      // itself returns immediately.
      Task.Factory.StartNew(() =>
      {
        try
        {
          deferredAction.Completed.WaitOne(-1);

          deferredAction.ReThrowIfNeeded();
        }
        catch (Exception Ex)
        {
          MessageBox.Show("Error : " + Ex.Message);
        }
      });
    }

    private RelayCommand commandSearch;
    public ICommand CommandSearch { get { return commandSearch ?? (commandSearch = new RelayCommand(X => this.HandleFilter(false), X => true)); } }

    private RelayCommand commandToggleSelection = null;
    public ICommand CommandToggleSelection { get { return commandToggleSelection ?? (commandToggleSelection = new RelayCommand(X => this.ToggleSelection(X as TypeVm), X => true)); } }

    /// <summary>
    /// The selected list holds element types, so the matching entry is found by Equals on the
    /// wrapped ElementType. The item's IsSelected flag is kept in step with whether the entry is
    /// added or removed.
    /// </summary>
    private void ToggleSelection(TypeVm typeVM)
    {
      if (typeVM == null) return;

      var bFound = selectedTypes.FirstOrDefault(X => X.Equals(typeVM.ElementType));
      if (bFound == null)
      {
        typeVM.IsSelected = true;
        selectedTypes.Add(typeVM.ElementType);
        return;
      }

      selectedTypes.Remove(bFound);
      typeVM.IsSelected = false;

      return;

    }

    private IExternalEventManager eventManager;
  }
}
