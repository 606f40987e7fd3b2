using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.Model.Catalog;
using sydeTro.RevitPlugin.Model.Configuration.Store;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.Model.SharedParameters;
using sydeTro.RevitPlugin.States;
using sydeTro.RevitPlugin.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace sydeTro.RevitPlugin.Tests
{
    /// <summary>
    /// Revit's part for the tests: a stand-in session with an active document, and the add-in's
    /// services registered as AddinBase registers them, but for the window controller and the
    /// external event loop, which need WPF and Revit.
    /// </summary>
    internal class Host
    {
        /// <summary>
        /// Lazy makes the first read of BaseUrl start the server, and later reads from any Host
        /// reuse it. Port 0 lets the system pick a free port, and the listener is stopped again so
        /// PortalServer can bind that port itself.
        /// </summary>
        private static readonly Lazy<sydeTro.PortalServer.PortalServer> server = new Lazy<sydeTro.PortalServer.PortalServer>(() =>
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var started = new sydeTro.PortalServer.PortalServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            started.Start();
            return started;
        });

        public Host()
        {
            App = new UIApplication(new Application());
            // Opening the same path lets the session find this document by its full path, once
            // CreateDocument has added it to the session's documents. The active view then holds
            // Document rather than a new empty one.
            Document = App.Application.CreateDocument(Path.Combine(Path.GetTempPath(), "sydeTro-tests", "Ecole.rvt"));
            App.OpenAndActivateDocument(Document.PathName);
            var controlled = new UIControlledApplication(App);

            State = new ApplicationState();
            var locator = ServiceLocator.Instance;
            locator.Register<IConfigurationStore>(new ConfigurationStore());
            locator.Register<IWindowController>(Windows);
            locator.Register<IApplicationState>(State);
            locator.Register<ICatalog>(new Catalog());
            locator.Register<IExternalEventManager>(new InlineEventManager(App));
            locator.Register<IPortalProvider>(Portals);
            locator.Register<IIFCSharedParameters>(new IFCSharedParameters(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory), controlled));
            locator.Register<IdatBIMSharedParameters>(new sydeTroSharedParameters(new FileInfo(Path.Combine(Path.GetTempPath(), "sydeTro-tests", "shared.txt")), controlled));
        }

        public static string BaseUrl => server.Value.BaseUrl;
        public UIApplication App { get; }
        public Document Document { get; }
        public ApplicationState State { get; }
        public WindowControllerDouble Windows { get; } = new WindowControllerDouble();
        /// <summary>
        /// Auto-property initializers run before the constructor body, so Windows and Portals
        /// already exist when they are registered. Reading BaseUrl here starts the shared server
        /// for the first Host.
        /// </summary>
        public PortalProvider Portals { get; } = new PortalProvider(BaseUrl);

        /// <summary>
        /// The product's open-dthx XML as the portal stand-in serves it.
        /// </summary>
        public static Stream Product(string id)
        {
            // The stored XML carries a {server} placeholder. It is replaced with the running
            // server's URL before the text is handed on as UTF-8 bytes.
            var xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "products", id + ".xml"));
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml.Replace("{server}", BaseUrl)));
        }

        /// <summary>
        /// The product as the catalog gives it after a download.
        /// </summary>
        public static Entity LoadProduct(string id)
        {
            var catalog = new Catalog();
            using (var xml = Product(id)) catalog.AddEntityFromStream(xml);
            // The catalog is new, so the entity added from the stream sits at index 0. A stream
            // that adds none makes this throw.
            return catalog.AvailableEntities[0];
        }

        public void InTransaction(Action action)
        {
            using (var t = new Transaction(Document, "test"))
            {
                // Start comes before the action and Commit after it, so changes the action makes
                // are committed. An exception from the action skips Commit.
                t.Start();
                action();
                t.Commit();
            }
        }
    }

    /// <summary>
    /// Records the windows the add-in opens; WPF does not run here.
    /// </summary>
    internal class WindowControllerDouble : IWindowController
    {
        public List<ViewModelBase> Opened { get; } = new List<ViewModelBase>();
        public int Closed { get; private set; }
        /// <summary>
        /// This is settable so a test can make HaveOpenWindow report an open window without opening
        /// one.
        /// </summary>
        public bool IsOpen { get; set; }

        public bool CefActivated => false;
        public bool HaveOpenWindow() => IsOpen;
        public void OpenWindow(ViewModelBase viewmodel) => OpenWindowSized(viewmodel);

        public void OpenWindowSized(ViewModelBase viewmodel)
        {
            Opened.Add(viewmodel);
            IsOpen = true;
        }

        public void CloseWindow()
        {
            Closed++;
            IsOpen = false;
        }
    }

    /// <summary>
    /// Runs each queued item at once on the stand-in session, as Revit runs the external event.
    /// </summary>
    internal class InlineEventManager : IExternalEventManager
    {
        private readonly UIApplication app;

        public InlineEventManager(UIApplication app)
        {
            this.app = app;
        }

        public void EnqueueItem(QueueItem item)
        {
            try
            {
                // Exceptions go to the item through SetError instead of reaching the caller of
                // EnqueueItem, so a failing item does not fail the test at this call.
                item.Execute(app);
            }
            catch (Exception ex)
            {
                item.SetError(ex);
            }
        }
    }
}
