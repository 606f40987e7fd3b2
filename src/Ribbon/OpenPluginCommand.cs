using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.States;

namespace sydeTro.RevitPlugin.Ribbon
{
    /// <summary>
    /// The ribbon button that opens the plug-in. A press while a window is open does nothing.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Button("sydeTro", "Catalogue", "OpenPlugin", "sydeTro", Tooltip = "Ouvrir le portail sydeTro")]
    public class OpenPluginCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var state = ServiceLocator.Instance.Resolve<IApplicationState>();
            if (state.CanOpenDialog()) state.OpenPlugin();
            return Result.Succeeded;
        }
    }
}
