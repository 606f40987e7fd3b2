/*
 * Lets an Image show a bitmap read from a resource embedded in an assembly, chosen through two
 * attached properties: the resource name and a Type whose assembly holds it. Both properties share
 * one change handler, so the image reloads whenever either changes and appears only once both are
 * set. A name that is not found clears the image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace sydeTro.RevitPlugin.MVVM
{
    static class RevitImageSourceExtension
    {
        /// <summary>
        /// Both properties are registered with Image as owner type, and the shared handler ignores
        /// any other target.
        /// </summary>
        public static readonly DependencyProperty EmbededResourceSourceProperty =
            DependencyProperty.RegisterAttached("EmbededResourceSource", typeof(string), typeof(Image), new UIPropertyMetadata(null, EmbededResourceSourcePropertyChanged));
        public static readonly DependencyProperty EmbededResourceSourceContainerProperty =
            DependencyProperty.RegisterAttached("EmbededResourceSourceContainer", typeof(Type), typeof(Image), new UIPropertyMetadata(null, EmbededResourceSourcePropertyChanged));

        public static string GetEmbededResourceSource(DependencyObject element)
        {
            return (string)element.GetValue(EmbededResourceSourceProperty);
        }

        public static void SetEmbededResourceSource(DependencyObject element, object value)
        {
            element.SetValue(EmbededResourceSourceProperty, value);
        }

        public static Type GetEmbededResourceSourceContainer(DependencyObject element)
        {
            return (Type)element.GetValue(EmbededResourceSourceContainerProperty);
        }

        public static void SetEmbededResourceSourceContainer(DependencyObject element, object value)
        {
            element.SetValue(EmbededResourceSourceContainerProperty, value);
        }

        public static void EmbededResourceSourcePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var image = target as Image;
            if (image == null) return;

            // Without a container type no assembly is known, so nothing changes; setting the name
            // before the container simply waits here until the container is set.
            var resourceContainer = GetEmbededResourceSourceContainer(target);
            if (resourceContainer == null) return;

            var resourceName = GetEmbededResourceSource(target);

            var assemblyBuildingImageClass = System.Reflection.Assembly.GetAssembly(resourceContainer);
            // The name must equal a manifest resource name exactly, since List.Contains compares
            // strings case-sensitively, so "Icons.Logo.png" does not match "icons.logo.png".
            if (!string.IsNullOrWhiteSpace(resourceName)
                    && assemblyBuildingImageClass.GetManifestResourceNames().ToList().Contains(resourceName))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = assemblyBuildingImageClass.GetManifestResourceStream(resourceName);
                // OnLoad decodes the whole stream during EndInit, which is why the stream can be
                // disposed on the next lines while the bitmap keeps its pixels.
                bitmap.CacheOption = BitmapCacheOption.OnLoad; //is evaluated when begin is called, so the stream can be closed
                bitmap.EndInit();
                bitmap.StreamSource.Dispose();
                image.Source = bitmap;
            }
            else // Resource wasn't found
            {
                // Clearing here keeps a previously loaded picture from staying visible after the
                // name changes to one that does not exist.
                image.Source = null;
            }
        }
    }
}
