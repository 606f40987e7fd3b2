/*
 * Lets the user download an entity's attachments to a chosen folder. The constructor wraps each
 * attachment in an AttachementViewModel and sets the selection flags from how many there are. It
 * then fills the suggested folders: Path1 comes later from the active Revit document's folder,
 * through an item queued on the external event manager and awaited on a pool thread, and Path2 is
 * the Downloads folder. The import command shows one save dialog per chosen attachment, using the
 * folder of the ticked option. It hands the downloaded attachment to AttachmentImporter and then
 * switches the application state to PortalActive.
 */
using Autodesk.Revit.UI;
using Microsoft.Win32;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.Model.Attachments;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.States;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Syroot.Windows.IO;
using System.IO;

namespace sydeTro.RevitPlugin.ViewModel.Attachments
{
    //--------------------------------------------------
    class EntityVisualViewmodel : ViewModelBase
    {
        public EntityVisualViewmodel(Entity entity) : base("Géométrie")
        {
            this.parentEntity = entity;
            this.attachments = new System.Collections.ObjectModel.ObservableCollection<AttachementViewModel>(
                entity.Attachements.Select(X => new AttachementViewModel(X)).ToList()
                );
            // With one attachment, IsSelectable is true but NeedsSelection is false, so the
            // command imports it without a tick. With zero attachments, neither flag is set and
            // the import loop has nothing to run.
            isSelectable = attachments.Count > 0;
            this.needsSelection = attachments.Count > 1;

            // The context is captured on the constructing thread so the background wait can post
            // the Path1 update back to it.
            LoadSuggestedPaths(System.Threading.SynchronizationContext.Current);
        }

        //--------------------------------------------------
        private void LoadSuggestedPaths(System.Threading.SynchronizationContext context)
        {
            // The function receives a UIApplication and runs when the manager processes the queue,
            // not here. The manager signals item1.Completed when it has run.
            IExternalEventManager mng = ServiceLocator.Instance.Resolve<IExternalEventManager>();
            var item1 = new QueueItemFunction<string>()
            {
                FunctionToExecute = (UIApplication app) =>
                {
                    var path = app.ActiveUIDocument.Document.PathName;
                    // An unsaved document has an empty PathName, so the suggested folder becomes
                    // an empty string instead of throwing in FileInfo.
                    if (string.IsNullOrWhiteSpace(path))
                        return "";
                    return new FileInfo(path).Directory.FullName;
                }
            };
            mng.EnqueueItem(item1);


            // Waits on a pool thread so the UI is not blocked; Path1 stays null until the queued
            // item completes, and stays null when it fails.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // This blocks only the pool thread until the queued function has run.
                    item1.Completed.WaitOne();
                    // Any exception thrown inside the Revit function is raised here, so it reaches
                    // the catch below and is shown to the user.
                    item1.ReThrowIfNeeded();
                    // Posting runs the Path1 setter, and its property notifications, on the
                    // captured context's thread.
                    context.Post((X) => Path1 = item1.Result, null);
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(string.Format("Error : {0}", e.Message));
                }
            });
            
            // Path2 is set synchronously, so it is available at once, unlike Path1.
            Path2 = KnownFolders.Downloads.Path;
        }


        //--------------------------------------------------
        RelayCommand commandImportSelected;
        Entity parentEntity;
        bool needsSelection;

        //--------------------------------------------------
        string path_option1, path_option2, path_option3;
        /// <summary>
        /// Option1 is ticked by default, so the document folder is the default target. The three
        /// flags are independent bools.
        /// </summary>
        bool option1 = true, option2, option3;

        //--------------------------------------------------
        public bool Option1
        {
            get { return option1; }
            set { if (option1 == value) return; this.OnPropertyChanging(() => Option1); option1 = value; this.OnPropertyChanged(() => Option1); }
        }
        public bool Option2
        {
            get { return option2; }
            set { if (option2 == value) return; this.OnPropertyChanging(() => Option2); option2 = value; this.OnPropertyChanged(() => Option2); }
        }
        public bool Option3
        {
            get { return option3; }
            set { if (option3 == value) return; this.OnPropertyChanging(() => Option3); option3 = value; this.OnPropertyChanged(() => Option3); }
        }
        public string Path1
        {
            get { return path_option1; }
            // These setters raise notifications even when the value is unchanged.
            private set { this.OnPropertyChanging(() => Path1); path_option1 = value; this.OnPropertyChanged(() => Path1); }
        }
        public string Path2
        {
            get { return path_option2; }
            private set { this.OnPropertyChanging(() => Path2); path_option2 = value; this.OnPropertyChanged(() => Path2); }
        }
        public string Path3
        {
            get { return path_option3; }
            private set { this.OnPropertyChanging(() => Path3); path_option3 = value; this.OnPropertyChanged(() => Path3); }
        }

        //--------------------------------------------------
        bool isSelectable;
        ObservableCollection<AttachementViewModel> attachments;

        //--------------------------------------------------
        public bool IsSelectable => isSelectable;
        public bool NeedsSelection => needsSelection;
        public ICollectionView Attachments
        {
            get
            {
                // Each read builds a new CollectionViewSource, so every get returns a fresh view
                // sorted by the wrapped attachment's Name.
                var cw = new CollectionViewSource { Source = attachments };
                var icw = cw.View;
                icw.SortDescriptions.Add(new SortDescription("Attachement.Name", ListSortDirection.Ascending));
                return icw;
            }
        }

        //--------------------------------------------------
        public ICommand CommandImportSelected
        {
            // The command is created on first access and reused afterwards.
            get { return commandImportSelected ?? (commandImportSelected = new RelayCommand(X => ImportSelected(X), Z => CanImportSelected(Z))); }
        }
        bool CanImportSelected(object x)
        {
            // Import is allowed when a choice is not needed (one attachment or none) or when at
            // least one attachment is ticked.
            return (!needsSelection) || attachments.Any(Z => Z.IsSelected);
        }
        void ImportSelected(object x)
        {
            // Without a required choice, every attachment is processed. ToList snapshots the list
            // before the per-attachment dialogs run.
            attachments.Where(X => X.IsSelected || (!needsSelection)).ToList().ForEach(a =>
            {
                string customSelectedPath = "";
                // Later ticked options override earlier ones: with Option1 and Option3 both true,
                // path_option3 is used.
                if (option1) customSelectedPath = path_option1;
                if (option2) customSelectedPath = path_option2;
                if (option3) customSelectedPath = path_option3;

                var sfd = new SaveFileDialog();
                sfd.FileName = parentEntity.Name;
                sfd.InitialDirectory = customSelectedPath;

                switch (a.Attachement.AttachmentType)
                {
                    case SupportedEntityAttachmentType.Rfa:
                        // For example, folder C:\Models and entity name Door give
                        // C:\Models\Door.rfa as the proposed file.
                        sfd.FileName = sfd.InitialDirectory + "\\" + parentEntity.Name + ".rfa";
                        sfd.Filter = "revit family (*.rfa)|*.rfa";
                        break;
                    case SupportedEntityAttachmentType.Rvt:
                        sfd.FileName = sfd.InitialDirectory + "\\" + parentEntity.Name + ".rvt";
                        sfd.Filter = "revit project (*.rvt)|*.rvt";
                        break;
                }
                // A cancelled dialog leaves only this lambda, so the remaining attachments still
                // get their own dialogs.
                if (!sfd.ShowDialog().Value)
                    return;

                switch (a.Attachement.AttachmentType)
                {
                    case SupportedEntityAttachmentType.Rfa:
                        // Download is called only after the user has confirmed a target file.
                        AttachmentImporter.ImportRfaFileAndAttachProperties(a.Attachement.Download(), parentEntity, sfd.FileName);
                        break;
                    case SupportedEntityAttachmentType.Rvt:
                        AttachmentImporter.ImportRvtFileAndAttachProperties(a.Attachement.Download(), parentEntity, sfd.FileName);
                        break;
                    default:
                        // Types other than Rfa and Rvt get no filter in the first switch and throw
                        // here, after their dialog has been confirmed.
                        throw new NotImplementedException();
                }

                // The state change happens after each imported attachment, not once at the end.
                IApplicationState state = ServiceLocator.Instance.Resolve<IApplicationState>();
                state.ChangeState(ApplicationState.ApplicationStateState.PortalActive);

            });
        }

    }
}
