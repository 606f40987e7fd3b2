/*
 * Marks a command class for the ribbon builder, which reads it by reflection and creates one push
 * button for that class. It gives the target tab, panel, button name and caption, plus optional
 * images, tooltip, description and help file.
 */
using System;

namespace sydeTro.RevitPlugin.Ribbon
{
    /// <summary>
    /// Only one attribute is allowed per class, which matches the builder taking just the first
    /// match.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class ButtonAttribute : Attribute, IButtonMetaData, IRibbonMetaData
    {
        public ButtonAttribute(string tabName, string panelName, string name, string buttonText)
        {
            PanelIndex = 0;
            TabName = tabName;
            PanelName = panelName;
            Name = name;
            Text = buttonText;

            // Buttons start enabled and visible unless named arguments override this, e.g.
            // [Button("Tab", "Panel", "Name", "Text", Enabled = false)].
            Enabled = true;
            Visible = true;
        }

        public bool Enabled
        {
            get; set;
        }

        public string Image
        {
            get; set;
        }

        public string LargeImage
        {
            get; set;
        }

        public string LongDescription
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public int PanelIndex
        {
            get; set;
        }

        public string PanelName
        {
            get; set;
        }

        public string TabName
        {
            get; set;
        }

        public string Text
        {
            get; set;
        }

        public string Tooltip
        {
            get; set;
        }

        public string TooltipImage
        {
            get; set;
        }

        public bool Visible
        {
            get; set;
        }

        public string HelpLocation
        {
            get; set;
        }
    }
}
