/*
 * Lets the user pick rooms in the active Revit document and write a downloaded entity's parameters
 * onto them. The constructor maps the entity's classes to Revit categories and queues a collector
 * on the external event manager. A background task waits for that collector and posts its results
 * back to the captured UI context, where only Room elements become RoomVm rows in a sorted,
 * filtered view. Toggling rows builds the selection list. The annotate command queues one
 * transaction over that list, then reports success and asks to be closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Types;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.ViewModel.Filter;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace sydeTro.RevitPlugin.ViewModel
{
    class InstanceTargetViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Created lazily by CommandAnnotateInstance and enabled only while at least one room is
        /// selected.
        /// </summary>
        private RelayCommand commandAnnotateInstance;

        private readonly Entity entity;
        /// <summary>
        /// Backing list of every room loaded from the document. It is filled only inside the posted
        /// UI callback, and bindings see it only through the view in roTargetableInstances.
        /// </summary>
        private ObservableCollection<RoomVm> targetableInstances = new ObservableCollection<RoomVm>();
        /// <summary>
        /// Name-sorted view over targetableInstances that hides rows whose IsVisible is false. It
        /// has to be refreshed after the list or any row's visibility changes, or the display goes
        /// stale.
        /// </summary>
        private ICollectionView roTargetableInstances = null;

        /// <summary>
        /// Rooms chosen for annotation, kept in step with the RoomVm.IsSelected flags by
        /// ToggleSelection and read by the transaction that AnnotateInstances queues.
        /// </summary>
        private ObservableCollection<Room> selectedInstances = new ObservableCollection<Room>();

        private Entity selectedDetailEntity = null;
        private EntityDetailViewModel selectedDetailViewModel;

        private string message;

        private RelayCommand commandToggleSelection;

        #endregion
        public InstanceTargetViewModel(Entity entity) : base("Instance Mapping")
        {
            this.entity = entity;

            // Wrapping the collection in a CollectionViewSource gives a view that sorts and
            // filters without reordering or shrinking the underlying list.
            this.roTargetableInstances = new CollectionViewSource
            {
                Source = targetableInstances
            }.View;
            this.roTargetableInstances.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(
                    "Name",
                    System.ComponentModel.ListSortDirection.Ascending));
            // The predicate only reads IsVisible on each row during a refresh; the rows decide
            // their own visibility in EvalFilter, called from HandleFilter.
            this.roTargetableInstances.Filter = (X => (X as RoomVm).IsVisible);

            var classifications = ClassificationAndTypeTranslator.TranslateToCategory(entity.Odthx.classes);

            // An entity whose classes map to no category cannot be matched to any element, so no
            // load is queued; the user is told and a close is requested.
            if (classifications.Count() == 0)
            {
                MessageBox.Show(string.Format("object not mapped to valid category (internal code : {0})", entity.Odthx.classes), "Erreur", MessageBoxButton.OK);
                this.OnCloseRequested();
            }
            else
            {
                var eventManager = ServiceLocator.Instance.Resolve<IExternalEventManager>();

                // Captured on the constructing thread so the results can be posted back to it,
                // because the Revit-side work and the waiting both run on other threads.
                var context = SynchronizationContext.Current;

                // The function runs later in Revit's API context when the event manager processes
                // its queue; app gives it the active document.
                var loadAvailableInstancesAction = new QueueItemFunction<IEnumerable<Element>>
                {
                    FunctionToExecute = app =>
                    {
                        var elements = new List<Element>();
                        foreach (var classification in classifications)
                        {
                            // A fresh collector is created for each category, and
                            // WhereElementIsNotElementType keeps placed instances while dropping
                            // type definitions.
                            var collector = new FilteredElementCollector(app.ActiveUIDocument.Document);
                            var familyInstances =
                                collector
                                    .OfCategory(classification)
                                    .WhereElementIsNotElementType()
                                    .OfType<Element>()
                                    .ToList();

                            elements.AddRange(familyInstances);
                        }

                        return elements;
                    }
                };
                eventManager.EnqueueItem(loadAvailableInstancesAction);

                // A pool thread blocks on Completed, so the UI thread stays responsive while Revit
                // runs the collector.
                Task.Factory.StartNew(() =>
                {
                    loadAvailableInstancesAction.Completed.WaitOne();
                    context.Post(state =>
                    {
                        // This runs before the list is cleared, so if it throws, the previously
                        // loaded rows stay in place.
                        loadAvailableInstancesAction.ReThrowIfNeeded();
                        targetableInstances.Clear();
                        // Only Room elements are kept: if the mapped categories yield 3 rooms and
                        // 2 other elements, 3 rows are added.
                        loadAvailableInstancesAction.Result.OfType<Room>()
                            .ToList()
                            .ForEach(X => targetableInstances.Add(new RoomVm(X)));
                        this.roTargetableInstances.Refresh();

                        OnPropertyChanged(() => this.AvailableInstances);
                    }, null);
                });
            }

            // Set after the mapping check, so the detail panel shows the entity even when no
            // category was found.
            SelectedDetailEntity = entity;
        }

        #region Binding
        public ICollectionView AvailableInstances
        {
            get
            {
                return this.roTargetableInstances;
            }
        }

        private string nameFilter;
        /// <summary>
        /// The setter only stores the text; rows are re-filtered when CommandSearch runs
        /// HandleFilter, not on each change.
        /// </summary>
        public string NameFilter
        {
            get
            {
                return nameFilter;
            }
            set
            {
                if (string.Equals(nameFilter, value)) return;
                OnPropertyChanging(() => NameFilter);
                this.nameFilter = value;
                OnPropertyChanged(() => NameFilter);
            }
        }
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                if (string.Equals(message, value)) return;
                OnPropertyChanging(() => Message);
                this.message = value;
                OnPropertyChanged(() => Message);
            }
        }

        public Entity Entity => entity;
        /// <summary>
        /// A one-item sequence wrapping Entity, for bindings that expect a list.
        /// </summary>
        public IEnumerable<Entity> Entities
        {
            get
            {
                yield return this.Entity;
            }
        }

        public Entity SelectedDetailEntity
        {
            get
            {
                return selectedDetailEntity;
            }
            set
            {
                // Reference comparison, so assigning the same entity does nothing, while a
                // different one rebuilds the detail view model before PropertyChanged is raised.
                if (selectedDetailEntity == value) return;
                OnPropertyChanging(() => SelectedDetailEntity);
                this.selectedDetailEntity = value;
                this.SelectedDetailViewModel = new EntityDetailViewModel(value);
                OnPropertyChanged(() => SelectedDetailEntity);
            }
        }
        public EntityDetailViewModel SelectedDetailViewModel
        {
            get
            {
                return selectedDetailViewModel;
            }

            private set
            {
                if (selectedDetailViewModel == value) return;
                OnPropertyChanging(() => SelectedDetailViewModel);
                this.selectedDetailViewModel = value;
                OnPropertyChanged(() => SelectedDetailViewModel);
            }
        }
        #endregion

        /// <summary>
        /// Each row re-evaluates its own visibility against the current text. The view is then
        /// refreshed so its Filter predicate sees the new IsVisible values.
        /// </summary>
        private void HandleFilter()
        {
            targetableInstances.ToList().ForEach(
                X => X.EvalFilter(this.nameFilter));
            roTargetableInstances.Refresh();
        }

        public ICommand CommandAnnotateInstance =>
            this.commandAnnotateInstance ?? (this.commandAnnotateInstance = new RelayCommand(
                X => AnnotateInstances(),
                X => CanAnnotateInstances()));

        private bool CanAnnotateInstances()
        {
            return selectedInstances.Count() > 0;
        }

        /// <summary>
        /// Every selected room is handled inside one queued transaction. A room whose annotation
        /// returns problem text gets a message box, but the loop continues and the transaction
        /// still commits.
        /// </summary>
        private void AnnotateInstances()
        {
            var eventManager = ServiceLocator.Instance.Resolve<IExternalEventManager>();

            var collectElements = new QueueItemAction
            {
                ActionToExecute = app =>
                {
                    using (var t = new Transaction(app.ActiveUIDocument.Document, "insert sydeTro parameters to instance object"))
                    {
                        t.Start();

                        foreach (var instance in selectedInstances)
                        {
                            // A non-blank return value is taken as an error description for that
                            // room only.
                            var pbLog = InstancePropertySetter.AnnotateTypeWithinInstanceParameters(entity, instance, app);
                            if (!string.IsNullOrWhiteSpace(pbLog))
                            {
                                MessageBox.Show($"Mapping Error : {pbLog}", "Mapping Error");
                            }
                        }

                        t.Commit();
                    }
                }
            };
            eventManager.EnqueueItem(collectElements);

            // Captured on the calling thread, which for a bound command is the UI thread, so the
            // success message and close request are posted there.
            var context = SynchronizationContext.Current;
            Task.Factory.StartNew(() =>
            {
                collectElements.Completed.WaitOne();
                context.Post((X) =>
                {
                    // If this throws, the success message and the close request are skipped.
                    collectElements.ReThrowIfNeeded();
                    MessageBox.Show("la pièce a été annotée");
                    this.OnCloseRequested();
                }
                , null);
            });
        }

        private RelayCommand commandSearch;
        public ICommand CommandSearch =>
            this.commandSearch ?? (this.commandSearch = new RelayCommand(
                X => HandleFilter(),
                X => true));


        public ICommand CommandToggleSelection =>
            this.commandToggleSelection ?? (this.commandToggleSelection = new RelayCommand(
                X => ToggleSelection(X as RoomVm),
                X => true));

        /// <summary>
        /// Adds the room when it is not yet selected and removes it otherwise, flipping IsSelected
        /// to match. A parameter that is not a RoomVm arrives as null and does nothing.
        /// </summary>
        private void ToggleSelection(RoomVm roomVm)
        {
            if (roomVm == null) return;

            // Matching is done on the wrapped Room via Equals, not on the RoomVm, so two wrappers
            // over the same element toggle the same entry.
            var current = selectedInstances.FirstOrDefault(X => X.Equals(roomVm.Element));

            if (current == null)
            {
                roomVm.IsSelected = true;
                selectedInstances.Add(roomVm.Element);
                return;
            }

            selectedInstances.Remove(current);
            roomVm.IsSelected = false;
        }
    }
}
