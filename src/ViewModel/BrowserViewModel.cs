/*
 * View model for the embedded portal browser: it holds the current and home URL and the access
 * token, along with commands to go home or to portal selection. HandleDownload sorts a download by
 * its content-disposition header. An XML file is loaded into the shared catalog just long enough
 * to raise DownloadedEntity with one entity and the page URL. Any other named file is buffered in
 * memory and saved later through a dialog run from the external event queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.Model.Catalog;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.States;
using static sydeTro.RevitPlugin.States.ApplicationState;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace sydeTro.RevitPlugin.ViewModel
{
    internal class BrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// Formatting with 42 gives /Export-Produit-42.html; the trigger constant is the part
        /// before the number.
        /// </summary>
        private const string PRODUCT_DOWNLOAD_LOCAL_PATH_TEMPLATE = "/Export-Produit-{0}.html";
        internal const string PRODUCT_DOWNLOAD_TRIGGER_LOCALPATH_PIECE = "/Export-Produit-";


        public class DownloadEventArgs : System.EventArgs
        {
            public Entity theEntity { get; set; }

            public string PreviousUrl { get; set; }
        }

        public event System.EventHandler<DownloadEventArgs> DownloadedEntity;

        protected virtual void OnDownloadedEntity(Entity entity, string url)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = DownloadedEntity;
            if (null != handler) handler(this, new DownloadEventArgs() { theEntity = entity, PreviousUrl = url });
        }

        private string homeurl = "https://fh.portal.example/?odx=1&fulltree=1";
        private string url = "https://fh.portal.example/?odx=1&fulltree=1";

        private RelayCommand commandNavigateHome;
        private RelayCommand commandSelectPortal;

        private string token;
        public BrowserViewModel(AccessToken token, Model.Portals.Portal portal)
            : base("Rechercher")
        {
            // Home and current URL both start at the portal URL, so CommandNavigateHome is
            // disabled until navigation moves away.
            this.token = token.Token;
            homeurl = portal.Url;
            url = portal.Url;
        }

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                // Setting the same URL raises no change notifications.
                if (string.Equals(url, value)) return;

                OnPropertyChanging(() => Url);
                url = value;
                OnPropertyChanged(() => Url);
            }
        }

        public string Token { get => token; }

        public ICommand CommandNavigateHome
        {
            get
            {
                return commandNavigateHome ?? (commandNavigateHome = new RelayCommand(X => NavigateHome(X), X => CanNavigateHome(X)));
            }
        }

        private bool CanNavigateHome(object x)
        {
            // Plain ordinal comparison, so a URL differing only in case or a trailing slash counts
            // as away from home.
            return !string.Equals(url, homeurl);
        }

        private void NavigateHome(object x)
        {
            Url = homeurl;
        }

        private bool? canselectportal;
        public ICommand CommandSelectPortal
        {
            get
            {
                return commandSelectPortal ?? (commandSelectPortal = new RelayCommand(X => SelectPortal(), X => CanSelectPortal()));
            }
        }

        private bool CanSelectPortal()
        {
            // The portal count is read once and cached for this view model's lifetime; later
            // changes to the available portals are not seen.
            if (canselectportal.HasValue) return canselectportal.Value;

            canselectportal = ServiceLocator.Instance.Resolve<IApplicationState>().AvailablePortals.Count() > 1;
            return canselectportal.Value;
        }

        private void SelectPortal()
        {
            ServiceLocator.Instance.Resolve<IApplicationState>().ChangeState(ApplicationStateState.PortalSelect);
        }

        /// <summary>
        /// Each call gives a new GUID name under the shared application data folder, e.g.
        /// C:\ProgramData\sydeTro\Temp\&lt;guid&gt;. The file itself is not created.
        /// </summary>
        internal string GetTempFile()
        {
            return string.Format(@"{0}\sydeTro\Temp\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), System.Guid.NewGuid());
        }

        /// <summary>
        /// For filename="prod.xml", rxIsOdthx captures prod while rxOther captures prod.xml; since
        /// rxOther also matches XML names, the XML test must run first.
        /// </summary>
        private static Regex rxIsOdthx = new Regex(@"^.*?filename\=""?(?<file>[^""]+?)\.xml.*?");
        private static Regex rxOther = new Regex(@"^.*?filename\=""?(?<file>[^""]+).*?");
        public void HandleDownload(Stream sourceFile, string contentdisp)
        {
            if (rxIsOdthx.IsMatch(contentdisp))
            {
                try
                {
                    ICatalog theCatalog = ServiceLocator.Instance.Resolve<ICatalog>();
                    theCatalog.Reset();
                    theCatalog.AddEntityFromStream(sourceFile);
                    sourceFile.Dispose();
                    // If the stream yields no entity, First throws and the catch ends the handling
                    // without raising DownloadedEntity.
                    Entity theEntity = theCatalog.AvailableEntities.First();
                    OnDownloadedEntity(theEntity, Url);
                    theCatalog.RemoveEntity(theEntity);
                }
                catch (System.Exception)
                {
                }
            }
            else if (rxOther.IsMatch(contentdisp))
            {
                // copy all data to the stream since the source stream can not set the Position property...


                MemoryStream ms = new MemoryStream();
                byte[] bytes = new byte[1024];

                var read = sourceFile.Read(bytes, 0, bytes.Length);

                while (read > 0)
                {
                    ms.Write(bytes, 0, read);
                    read = sourceFile.Read(bytes, 0, bytes.Length);
                }

                // The copy is needed because sourceFile is disposed right after queuing, before
                // the save action runs; rewinding lets that action read from the start.
                ms.Seek(0, SeekOrigin.Begin);

                IExternalEventManager manager = ServiceLocator.Instance.Resolve<IExternalEventManager>();
                // The dialog and file write run later, when the external event manager executes
                // the queued action with a UIApplication.
                QueueItemAction qi = new QueueItemAction()
                {
                    ActionToExecute = (UIApplication app) =>
                    {
                        // The header is matched again here to get the suggested file name, e.g.
                        // report.pdf.
                        string file = rxOther.Match(contentdisp).Groups["file"].Value;
                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.CheckPathExists = true;

                        dlg.FileName = file;
                        var result = dlg.ShowDialog();

                        if (result.Value)
                        {
                            FileInfo fi = new FileInfo(dlg.FileName);
                            // An existing file at the chosen path is deleted before a new one is
                            // created and filled from the buffer in 2048-byte chunks.
                            if (fi.Exists)
                                fi.Delete();
                            byte[] buffer = new byte[2048];

                            using (FileStream fs = new FileStream(fi.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                            {
                                var r = ms.Read(buffer, 0, buffer.Length);
                                while (r > 0)
                                {
                                    fs.Write(buffer, 0, r);
                                    r = ms.Read(buffer, 0, buffer.Length);
                                }
                            }
                        }
                    }
                };
                manager.EnqueueItem(qi);


                sourceFile.Dispose();
            }
        }
    }
}
