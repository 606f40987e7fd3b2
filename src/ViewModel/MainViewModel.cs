/*
 * Top-level view model that holds the browser, settings and test panels and opens a catalog panel
 * when the browser reports a downloaded entity. The download handler posts to the UI context
 * captured at construction. There it switches the application state to the download state, then
 * builds an InstanceTargetViewModel when the entity's first mapped category is rooms, or an
 * EntityViewModel otherwise. Closing that panel clears CatalogViewModel, which hides it through
 * CatalogVisible, and returns the state to portal-active.
 */
using System;
using System.Threading;
using Autodesk.Revit.DB.Architecture;
using sydeTro.RevitPlugin.Model;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.States;
using System.Linq;
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.ViewModel.Filter;
using sydeTro.RevitPlugin.ViewModel.Settings;

namespace sydeTro.RevitPlugin.ViewModel
{
    class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor so the download handler can hand its work to the
        /// constructing thread, whichever thread raises the event.
        /// </summary>
        private SynchronizationContext context = null;

        private ViewModelBase activeModel;
        private ViewModelBase settingsModel;
        private ViewModelBase catalogViewModel;
        private ViewModelBase testModel;
        private BrowserViewModel browserVm;
        #region Constructors
        private string orgUrl = null;

        public MainViewModel(AccessToken token, Model.Portals.Portal portal) : base("sydeTro")
        {
            this.context = SynchronizationContext.Current;

            this.browserVm = new BrowserViewModel(token, portal);
            browserVm.DownloadedEntity += BrowserVm_DownloadedEntity;
            // The browser is the panel shown first; the catalog panel is added on top of it only
            // after a download.
            this.activeModel = this.browserVm;

            this.settingsModel = new SettingsViewModel();

            this.testModel = new TestViewModel();
        }

        private void BrowserVm_DownloadedEntity(object sender, BrowserViewModel.DownloadEventArgs e)
        {
            try
            {
                // The outer try only guards the Post call itself; exceptions thrown inside the
                // posted callback are caught by the inner try.
                context.Post(X =>
                {
                    try
                    {
                        var state = ServiceLocator.Instance.Resolve<IApplicationState>();
                        state.ChangeState(ApplicationState.ApplicationStateState.PortalDownload);

                        // Only the first mapped category decides. An entity whose classes map to
                        // nothing yields the enum default and so takes the EntityViewModel branch.
                        var isRoom = ClassificationAndTypeTranslator.TranslateToCategory(
                            e.theEntity.Odthx.classes).FirstOrDefault() == BuiltInCategory.OST_Rooms;

                        if (isRoom)
                        {
                            var vm2 = new InstanceTargetViewModel(e.theEntity);
                            orgUrl = e.PreviousUrl;
                            // Subscribing here lets the child panel remove itself through its
                            // close command or OnCloseRequested.
                            vm2.CloseRequested += this.Vm_CloseRequested;
                            this.CatalogViewModel = vm2;
                        }
                        else
                        {
                            var vm = new EntityViewModel(e.theEntity);
                            orgUrl = e.PreviousUrl;
                            vm.CloseRequested += this.Vm_CloseRequested;
                            this.CatalogViewModel = vm;

                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(string.Format("Error : {0}", ex.Message));
                        // Leaves the download state, as closing the product does.
                        ServiceLocator.Instance.Resolve<IApplicationState>().ChangeState(ApplicationState.ApplicationStateState.PortalActive);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("Error : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Shared by both child panel types. Clearing the panel and resetting the state together
        /// keeps CatalogVisible and the application state in step.
        /// </summary>
        private void Vm_CloseRequested(object sender, System.EventArgs e)
        {
            this.CatalogViewModel = null;
            
            // force state change
            var state = ServiceLocator.Instance.Resolve<IApplicationState>();
            state.ChangeState(ApplicationState.ApplicationStateState.PortalActive);
        }
        #endregion Constructors

        #region Bindings
        public ViewModelBase ActiveModel
        {
            get
            {
                return activeModel;
            }
            set
            {
                if (activeModel == value) return;
                this.OnPropertyChanging(() => this.ActiveModel);
                this.activeModel = value;
                this.OnPropertyChanged(() => this.ActiveModel);
            }
        }

        public ViewModelBase CatalogViewModel
        {
            get
            {
                return catalogViewModel;
            }
            // There is no equality check, so every assignment raises change notifications.
            // CatalogVisible is raised too because it is computed from this field.
            private set
            {
                this.OnPropertyChanging(() => this.CatalogViewModel);
                this.catalogViewModel = value;
                this.OnPropertyChanged(() => this.CatalogViewModel);
                this.OnPropertyChanged(() => this.CatalogVisible);

            }
        }

        /// <summary>
        /// True exactly while a child panel is set: false at start, true after a download, false
        /// again after a close.
        /// </summary>
        public bool CatalogVisible { get { return catalogViewModel != null; } }

        public ViewModelBase SettingsViewModel { get { return settingsModel; } }

        public ViewModelBase TestViewModel { get { return testModel; } }
        #endregion Bindings
    }
}
