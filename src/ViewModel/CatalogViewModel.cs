/*
 * View model for the temporary catalog list. It shows the shared catalog's entities grouped by
 * Manufacturer and sorted by Brand, and turns the chosen entity into a fresh EntityViewModel and
 * EntityDetailViewModel exposed as ActiveEntity and ActiveEntityDetail.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using sydeTro.RevitPlugin.Model.Catalog;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.MVVM;

namespace sydeTro.RevitPlugin.ViewModel
{
    class CatalogViewModel : ViewModelBase
    {
        ICatalog catalog = null;
        ICollectionView entitySource;

        Entity selectedEntity = null;
        EntityDetailViewModel activeEntityDetail = null;
        EntityViewModel activeEntity = null;

        public CatalogViewModel()
            : base("Catalogue Temporaire")
        {
            catalog = ServiceLocator.Instance.Resolve<ICatalog>();

            // GetDefaultView returns the same view for the same collection, so the grouping is
            // added only when absent, which avoids duplicating it for each new CatalogViewModel.
            entitySource = CollectionViewSource.GetDefaultView(catalog.AvailableEntities);

            if (entitySource.GroupDescriptions.Count() == 0)
            {
                entitySource.GroupDescriptions.Add(new PropertyGroupDescription("Manufacturer"));
                entitySource.SortDescriptions.Add(new SortDescription("Brand", ListSortDirection.Ascending));
            }


        }

        public object SelectedEntity
        {
            get
            {
                return selectedEntity;
            }
            set
            {
                // Compares against the raw value, so a non-Entity object passes this check and is
                // stored as null.
                if (selectedEntity == value) return;

                OnPropertyChanging(() => SelectedEntity);
                selectedEntity = value as Entity;
                // The child view models are rebuilt between the changing and changed
                // notifications, so listeners of SelectedEntity find them already in place.
                HandleEntitySelection();
                OnPropertyChanged(() => SelectedEntity);
            }
        }

        public EntityViewModel ActiveEntity
        {
            get
            {
                return activeEntity;
            }
            private set
            {
                if (activeEntity == value) return;

                OnPropertyChanging(() => ActiveEntity);
                activeEntity = value;
                OnPropertyChanged(() => ActiveEntity);
            }
        }


        public EntityDetailViewModel ActiveEntityDetail
        {
            get
            {
                return activeEntityDetail;
            }
            set
            {
                if (activeEntityDetail == value) return;

                OnPropertyChanging(() => ActiveEntityDetail);
                activeEntityDetail = value;
                OnPropertyChanged(() => ActiveEntityDetail);
            }
        }

        #region Properties

        /// <summary>
        /// Exposes the grouped, sorted view rather than the raw collection.
        /// </summary>
        public ICollectionView AvailableEnities
        {
            get
            {
                return entitySource;
            }
        }
        #endregion

        void HandleEntitySelection()
        {
            if (selectedEntity != null)
            {
                // Each selection builds new view models rather than reusing the previous ones;
                // null clears both.
                ActiveEntity = new EntityViewModel(selectedEntity);
                ActiveEntityDetail = new EntityDetailViewModel(selectedEntity);
            }
            else
            {
                ActiveEntity = null;
                ActiveEntityDetail = null;
            }
        }

        RelayCommand commandAddTestFile;
    }
}
