/*
 * Makes sure a WPF Application exists when the host process has none, then reloads its resources
 * from three compiled XAML dictionaries in this assembly. An application created here shuts down
 * only when told to explicitly. Every call discards whatever resources the current application
 * already holds before loading the three dictionaries again.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace sydeTro.RevitPlugin.MVVM.Resources
{
    public class ApplicationResourcesBuilder
    {
        /// <summary>
        /// Holds the Application created here, so one is made at most once while this field is set.
        /// </summary>
        private static System.Windows.Application createdApplication;
        public static void EnsureAppResourcesWithoutLocator()
        {
            if (System.Windows.Application.Current == null)
            {
                if (createdApplication == null)
                    createdApplication = new System.Windows.Application();

                // With explicit shutdown, closing the last window does not end the Application,
                // and windows opened later can still use it and its resources.
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                System.Windows.Application.Current.Exit += Current_Exit;
            }
            // Clearing first makes every call a full rebuild, which also drops any resources the
            // host application had added.
            System.Windows.Application.Current.Resources.Clear();
            System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
            // After the two clears the count is always zero, so this block runs on every call.
            if (System.Windows.Application.Current.Resources.MergedDictionaries.Count == 0)
            {
                List<Uri> merges = new List<Uri>();
                merges.Add(new System.Uri("/sydeTro.RevitPlugin;component/Resources/datBIMcolors.xaml", UriKind.Relative));
                merges.Add(new System.Uri("/sydeTro.RevitPlugin;component/Resources/Converters.xaml", UriKind.Relative));
                merges.Add(new System.Uri("/sydeTro.RevitPlugin;component/Resources/ModelMapping.xaml", UriKind.Relative));
                foreach (Uri merge in merges)
                {
                    // LoadComponent reads the compiled XAML named by the
                    // "/assembly;component/path" form; the `as` cast gives null for anything that
                    // is not a ResourceDictionary.
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(System.Windows.Application.LoadComponent(merge)
                   as System.Windows.ResourceDictionary);
                }
            }
        }

        /// <summary>
        /// Application resources will be created if they was'nt instantiated either by MS PowerShell or manually
        /// </summary>
        public static void EnsureApplicationResources()
        {
            // Delegates unchanged to EnsureAppResourcesWithoutLocator.
            EnsureAppResourcesWithoutLocator();
        }

        private static void Current_Exit(object sender, ExitEventArgs e)
        {

        }
    }
}
