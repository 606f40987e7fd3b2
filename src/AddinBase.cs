using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.EventManager;
using sydeTro.RevitPlugin.Model.Catalog;
using sydeTro.RevitPlugin.Model.Configuration.Store;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.Model.SharedParameters;
using sydeTro.RevitPlugin.Ribbon;
using sydeTro.RevitPlugin.States;
using System.IO;

namespace sydeTro.RevitPlugin
{
    /// <summary>
    /// The add-in's entry point, named in sydeTro.addin: registers the services, builds the ribbon
    /// and follows the active document.
    /// </summary>
    public class AddinBase : IExternalApplication
    {
        private ApplicationState state;

        public Result OnStartup(UIControlledApplication application)
        {
            state = new ApplicationState();
            var locator = ServiceLocator.Instance;
            locator.Register<IConfigurationStore>(new ConfigurationStore());
            locator.Register<IWindowController>(new WindowController());
            locator.Register<IApplicationState>(state);
            locator.Register<ICatalog>(new Catalog());
            // Built here, on Revit's thread, whose dispatcher it keeps.
            locator.Register<IExternalEventManager>(new ExternalEventManager("sydeTro"));
            locator.Register<IPortalProvider>(new PortalProvider(Properties.Settings.Default.PortalServiceUrl));
            // Revit keeps "IFC Shared Parameters.txt" in the folder of its API assembly.
            locator.Register<IIFCSharedParameters>(new IFCSharedParameters(new FileInfo(typeof(Document).Assembly.Location).Directory, application));
            locator.Register<IdatBIMSharedParameters>(new sydeTroSharedParameters(new FileInfo(Path.Combine(Path.GetTempPath(), "sydeTro", "sharedparameters.txt")), application));

            new CommandContainer(this).BuildRibbon(application);
            application.ViewActivated += (sender, e) => state.ViewChanged(e.Document.PathName);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            state.ApplicationShutdown();
            return Result.Succeeded;
        }
    }
}
