using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace sydeTro.RevitPlugin.Utils
{
    /// <summary>
    /// Helper class to load BitmapSource images
    /// Save images to the project, set them as Embedded Resources
    /// The Resource naming convention is Project.Assembly.Namespace.ImageFilename.extension
    /// </summary>
    static class ImageUtil
    {

        /// <summary>
        /// Looks only in this plugin's own assembly and needs the full manifest resource name.
        /// </summary>
        public static BitmapSource GetEmbeddedImage(String imageFullName)
        {
            return GetEmbeddedImage(Assembly.GetExecutingAssembly(), imageFullName);
        }
        /// <summary>
        /// Load Embedded Resource Image from assembly manifest by specific assembly and name
        /// </summary>
        /// <param name="assembly">Assembly which has the Embedded Resource</param>
        /// <param name="imageName">Image name, which Resource is set, Project.Assembly.Namespace.ImageFilename.extension</param>
        /// <returns>Image object</returns>
        public static BitmapSource GetEmbeddedImageShortName(Assembly assembly, String imageName)
        {
            try
            {
                // A null or empty name, a missing resource or a stream that fails to decode all
                // yield null, so callers must handle null.
                if (!String.IsNullOrEmpty(imageName))
                {
                    // Prefixes the assembly's simple name: assembly Plugin with "Icons.add.png"
                    // looks up "Plugin.Icons.add.png". It resolves only when the resource prefix
                    // equals that name.
                    Stream imgStream = assembly.GetManifestResourceStream(string.Format("{0}.{1}", assembly.GetName().Name, imageName));
                    if (imgStream != null)
                        return BitmapFrame.Create(imgStream);
                }

                //we have an imageName, it's not null and empty
                //but we haven't returned an image, so embedded resource doesn't exist
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Load Embedded Resource Image from assembly manifest by specific assembly and name
        /// </summary>
        /// <param name="assembly">Assembly which has the Embedded Resource</param>
        /// <param name="imageFullName">Image name, which Resource is set, Project.Assembly.Namespace.ImageFilename.extension</param>
        /// <returns>Image object</returns>
        public static BitmapSource GetEmbeddedImage(Assembly assembly, String imageFullName)
        {
            try
            {
                // Same null results as the short-name variant, but the name is used exactly as
                // given.
                if (!String.IsNullOrEmpty(imageFullName))
                {
                    Stream imgStream = assembly.GetManifestResourceStream(imageFullName);
                    if (imgStream != null) 
                        return BitmapFrame.Create(imgStream);
                }

                //we have an imageName, it's not null and empty
                //but we haven't returned an image, so embedded resource doesn't exist
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
