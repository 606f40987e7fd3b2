using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace sydeTro.RevitPlugin.Utils
{
    static class RibbonExtension
    {
        /// <summary>
        /// Finds the panel of that name in the tab, creating the tab and the panel when absent.
        /// </summary>
        public static RibbonPanel GetRibbonPanel(this UIControlledApplication application, string tabName, string panelName)
        {
            try
            {
                application.CreateRibbonTab(tabName);
            }
            catch (Exception)
            {
                // The tab exists already.
            }
            return application.GetRibbonPanels(tabName).FirstOrDefault(X => X.Name == panelName) ?? application.CreateRibbonPanel(tabName, panelName);
        }
    }
}
