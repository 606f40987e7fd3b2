// Stand-in for the Syroot.Windows.IO.KnownFolders package, which no registry here serves: only the
// Downloads folder that the add-in asks for.
using System;
using System.IO;

namespace Syroot.Windows.IO
{
    public static class KnownFolders
    {
        public static KnownFolder Downloads { get; } = new KnownFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));
    }

    public class KnownFolder
    {
        internal KnownFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
