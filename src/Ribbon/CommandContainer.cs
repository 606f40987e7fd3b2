/*
 * Builds the Revit ribbon at startup by scanning this assembly for classes marked with
 * ButtonAttribute and adding one push button per class. Each button runs its class by full type
 * name from this assembly's file. The attribute's optional values are copied onto the button only
 * when they are present.
 */
using Autodesk.Revit.UI;
using sydeTro.RevitPlugin.Utils;
using System;
using System.Linq;
using System.Reflection;

namespace sydeTro.RevitPlugin.Ribbon
{
    internal class CommandContainer : IDisposable
    {
        public CommandContainer(AddinBase addinbase)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        public void BuildRibbon(UIControlledApplication application)
        {
            Assembly assembly = Assembly.GetAssembly(typeof(CommandContainer));
            // The true flag includes inherited attributes, so a subclass of a decorated command
            // class also gets its own button.
            foreach (Type type in assembly.GetTypes().Where(X => X.GetCustomAttributes(true).OfType<ButtonAttribute>().Count() > 0))
            {
                var attribute = type.GetCustomAttributes(typeof(ButtonAttribute), true).OfType<ButtonAttribute>().First();

                // Buttons that share TabName and PanelName are placed in the same panel.
                var panel = application.GetRibbonPanel(attribute.TabName, attribute.PanelName);
                // The attribute's Name identifies the button within its panel, and Revit loads the
                // command by assembly path and full type name when the button is clicked.
                var button = (PushButton)panel.AddItem(new PushButtonData(attribute.Name, attribute.Text, assembly.Location, type.FullName));

                // If the command class also implements IExternalCommandAvailability, Revit uses
                // that same class to decide when the button is available.
                if (type.GetInterfaces().Any(Z => Z.Equals(typeof(IExternalCommandAvailability))))
                {
                    button.AvailabilityClassName = type.FullName;
                }

                if (button == null)
                {
                    continue;
                }

                // Image names are resolved against this assembly's embedded resources; an empty
                // name leaves that image property unset.
                if (!string.IsNullOrEmpty(attribute.LargeImage))
                    button.LargeImage = ImageUtil.GetEmbeddedImageShortName(assembly, attribute.LargeImage);
                if (!string.IsNullOrEmpty(attribute.Image))
                    button.Image = ImageUtil.GetEmbeddedImageShortName(assembly, attribute.Image);
                // HelpLocation is passed to Revit as the path of a compiled help (CHM) file.
                if (!string.IsNullOrWhiteSpace(attribute.HelpLocation))
                    button.SetContextualHelp(new ContextualHelp(ContextualHelpType.ChmFile, attribute.HelpLocation));
                if (!string.IsNullOrWhiteSpace(attribute.LongDescription))
                    button.LongDescription = attribute.LongDescription;
                if (!string.IsNullOrWhiteSpace(attribute.Tooltip))
                    button.ToolTip = attribute.Tooltip;

                button.Enabled = attribute.Enabled;
                button.Visible = attribute.Visible;
            }
        }
    }
}
