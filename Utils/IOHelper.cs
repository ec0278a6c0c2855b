using System.IO;

namespace Utils
{
    public static class IOHelper
    {
        /// <summary>
        /// Copies the files of source into target (created if missing, files overwritten), and
        /// with recursive the sub-folders too.
        /// </summary>
        public static void DirectoryCopy(string source, string target, bool recursive)
        {
            var dir = new DirectoryInfo(source);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source folder not found: " + source);
            }
            Directory.CreateDirectory(target);
            foreach (var file in dir.GetFiles())
            {
                file.CopyTo(Path.Combine(target, file.Name), true);
            }
            if (recursive)
            {
                foreach (var sub in dir.GetDirectories())
                {
                    DirectoryCopy(sub.FullName, Path.Combine(target, sub.Name), true);
                }
            }
        }
    }
}
