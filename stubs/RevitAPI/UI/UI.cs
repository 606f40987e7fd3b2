// Stand-in for Revit's API (Revit cannot be had here): the user interface session, its documents,
// selection, external applications and commands, and external events. External events run their
// handler at once, inside Raise, on the session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Revit's Result also has Failed and Cancelled. Only Succeeded exists in this stub.
    /// </summary>
    public enum Result
    {
        Succeeded = 0,
    }

    public class UIApplication
    {
        internal static UIApplication Session { get; private set; }

        public UIApplication(Application application)
        {
            Application = application;
            Session = this;
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>
        /// Opens the document saved at fileName (a new empty one when the session holds none there:
        /// the stand-in does not read project files) and activates its view.
        /// </summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var fullName = Path.GetFullPath(fileName);
            var document = Application.Documents.FirstOrDefault(X => !string.IsNullOrWhiteSpace(X.PathName) && string.Equals(Path.GetFullPath(X.PathName), fullName, StringComparison.OrdinalIgnoreCase))
                ?? Application.CreateDocument(fileName);
            ActiveUIDocument = new UIDocument(document);
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document));
            return ActiveUIDocument;
        }
    }

    public class UIDocument
    {
        internal UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    public class UIControlledApplication
    {
        private readonly UIApplication application;
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(UIApplication application)
        {
            this.application = application;
            ControlledApplication = new ControlledApplication(application.Application);
        }

        public ControlledApplication ControlledApplication { get; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => application.ViewActivated += value;
            remove => application.ViewActivated -= value;
        }

        /// <summary>
        /// A tab name already used throws.
        /// </summary>
        public void CreateRibbonTab(string tabName)
        {
            if (tabs.ContainsKey(tabName)) throw new ArgumentException($"The tab '{tabName}' already exists.");
            tabs.Add(tabName, new List<RibbonPanel>());
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            GetRibbonPanels(tabName).Add(panel);
            return panel;
        }

        /// <summary>
        /// An unknown tab throws.
        /// </summary>
        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!tabs.TryGetValue(tabName, out var panels)) throw new ArgumentException($"The tab '{tabName}' does not exist.");
            return panels;
        }
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        /// <summary>
        /// The application is ignored here. Unlike Revit's ExternalCommandData, this stub gives
        /// commands no Application property through which to reach the session or its documents.
        /// </summary>
        public ExternalCommandData(UIApplication application)
        {
        }
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public void Raise() => handler.Execute(UIApplication.Session);
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> ids = new List<ElementId>();

        /// <summary>
        /// The ids are only kept. This stub has no GetElementIds, which Revit's Selection offers
        /// for reading them back.
        /// </summary>
        public void SetElementIds(ICollection<ElementId> elementIds) => ids = elementIds.ToList();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}
