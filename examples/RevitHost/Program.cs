using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin;

namespace RevitHost
{
    /// <summary>
    /// Does Revit's part for the add-in, and no more, on the Revit stand-in: a session with a small
    /// project, the add-in's start, a press on its ribbon button, and its end. The windows show only
    /// where WPF runs (Windows).
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var session = new UIApplication(new Application());
            var project = session.Application.CreateDocument(Path.Combine(Path.GetTempPath(), "sydeTro", "Ecole.rvt"));
            var structure = CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer> { new CompoundStructureLayer(200 / 304.8, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId) });
            new HostObjAttributes(project, BuiltInCategory.OST_Walls, "Mur de base", "Générique - 200 mm", structure);
            new HostObjAttributes(project, BuiltInCategory.OST_Floors, "Sol", "Dalle - 250 mm");
            new ElementType(project, BuiltInCategory.OST_Doors, "Porte simple", "0915 x 2134 mm").AddParameter(BuiltInParameter.FAMILY_WIDTH_PARAM, StorageType.Double, SpecTypeId.Length);
            new ElementType(project, BuiltInCategory.OST_Windows, "Fenêtre fixe", "0915 x 1220 mm");
            new Room(project, "Salle 101");
            new Room(project, "Salle 102");

            var startup = new UIControlledApplication(session);
            var addin = new AddinBase();
            addin.OnStartup(startup);
            session.OpenAndActivateDocument(project.PathName);

            // Revit runs a button's command from the assembly and class its PushButtonData names.
            var button = startup.GetRibbonPanels("sydeTro").SelectMany(X => X.GetItems()).OfType<PushButton>().First();
            var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName));
            string message = null;
            command.Execute(new ExternalCommandData(session), ref message, new ElementSet());

            // Revit's own message loop, until the plug-in's window is closed.
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            timer.Tick += (s, e) => frame.Continue = System.Windows.Application.Current?.Windows.Count > 0;
            timer.Start();
            Dispatcher.PushFrame(frame);

            addin.OnShutdown(startup);
        }
    }
}
