/*
 * Test panel whose one command downloads a family file and then loads it into the active Revit
 * document. The download runs asynchronously through WebClient. Its completion handler, built by
 * DownloadFileCompleted around the target file name, either shows the error or queues a load
 * transaction on the external event manager. A background task waits for that queued action and
 * shows any exception it rethrows.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.MVVM;

namespace sydeTro.RevitPlugin.ViewModel
{
    internal class TestViewModel : ViewModelBase
    {
        private RelayCommand commandDownloadFamily;
        /// <summary>
        /// Resolved once in the constructor and reused for every load.
        /// </summary>
        private IExternalEventManager eventManager = null;

        public TestViewModel() : base("Test")
        {
            eventManager = ServiceLocator.Instance.Resolve<IExternalEventManager>();
        }

        public ICommand CommandDownloadFamily =>
            this.commandDownloadFamily ?? (this.commandDownloadFamily = new RelayCommand(
                x => GoDownloadFamily(x),
                x => CanDownloadFamily(x)));

        private bool CanDownloadFamily(object x)
        {
            return true;
        }

        private void GoDownloadFamily(object x)
        {
            downloadFamilyAndLoad();
        }

        /// <summary>
        /// Returns as soon as the download has started; loading into Revit happens later in the
        /// completion handler.
        /// </summary>
        private void downloadFamilyAndLoad()
        {
            using (var client = new WebClient())
            {
                var sourceUri = new Uri("http://downloads.example/downloads/SolidSolidCut.rfa");
                var filename = @"C:\Users\sampleuser\Downloads\test.rfa";

                // Load the family in Revit after the file has been downloaded
                client.DownloadFileCompleted += DownloadFileCompleted(filename);

                client.DownloadFileAsync(sourceUri, filename);
                return;
            }
        }

        /// <summary>
        /// The returned handler closes over filename, so when the download finishes it knows which
        /// file to load.
        /// </summary>
        public AsyncCompletedEventHandler DownloadFileCompleted(string filename)
        {
            Action<object, AsyncCompletedEventArgs> callback =
                (sender, e) =>
                {
                    // A failed download shows its message and queues nothing for Revit.
                    if (e.Error != null)
                    {
                        MessageBox.Show(string.Format("Error : {0}", e.Error.Message));
                        return;
                    }

                    LoadFileInRevit(filename);
                };

            return new AsyncCompletedEventHandler(callback);
        }

        /// <summary>
        /// Loading changes the document, so it is queued on the event manager to run in Revit's API
        /// context and wrapped in a transaction.
        /// </summary>
        private void LoadFileInRevit(string filename)
        {
            var loadFamily = new QueueItemAction
            {
                ActionToExecute = app =>
                {
                    using (var t = new Transaction(
                        app.ActiveUIDocument.Document, "Add Type sydeTro"))
                    {
                        t.Start();

                        Family family;
                        app.ActiveUIDocument.Document.LoadFamily(filename, out family);

                        t.Commit();
                    }
                }
            };
            this.eventManager.EnqueueItem(loadFamily);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Waits on a pool thread with no time limit until the event manager signals
                    // that the load has run.
                    loadFamily.Completed.WaitOne(Timeout.Infinite);
                    loadFamily.ReThrowIfNeeded();
                }
                catch (Exception e)
                {
                    // Exceptions from the wait or the rethrow are shown here instead of staying
                    // unobserved inside the task.
                    MessageBox.Show(string.Format("Error : {0}", e.Message));
                }
            });
        }
    }
}
