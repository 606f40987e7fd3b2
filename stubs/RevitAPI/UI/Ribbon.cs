// Stand-in for Revit's API (Revit cannot be had here): ribbon panels and push buttons. A push button
// keeps the assembly and class of its command, which a host uses to run it on a click.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public class RibbonPanel
    {
        private readonly List<PushButton> items = new List<PushButton>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public PushButton AddItem(PushButtonData itemData)
        {
            var item = new PushButton(itemData);
            items.Add(item);
            return item;
        }

        public IList<PushButton> GetItems() => items.ToArray();
    }

    public class PushButtonData
    {
        /// <summary>
        /// The name and text are dropped here. Revit's PushButtonData keeps them, and the button
        /// shows its text on the ribbon.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PushButton
    {
        internal PushButton(PushButtonData data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
        }
    }

    public enum ContextualHelpType
    {
        ChmFile,
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
        }
    }
}
