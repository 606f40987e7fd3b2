// Stand-in for Revit's API (Revit cannot be had here): ribbon panels and push buttons. A push button
// keeps the assembly and class of its command, which a host uses to run it on a click.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = itemData.CreateItem();
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => items.ToArray();
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal abstract RibbonItem CreateItem();
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }

        internal override RibbonItem CreateItem() => new PushButton(this);
    }

    public abstract class RibbonItem
    {
        private ContextualHelp help;

        protected RibbonItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
    }

    public abstract class RibbonButton : RibbonItem
    {
        protected RibbonButton(string name)
            : base(name)
        {
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data)
            : base(data.Name)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public enum ContextualHelpType
    {
        Url,
        ChmFile,
        ContextId,
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }
}
