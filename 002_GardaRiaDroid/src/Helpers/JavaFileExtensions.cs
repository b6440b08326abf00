using System.IO;

namespace GardaRia.Droid.Helpers
{
    public static class JavaFileExtensions
    {
        /// <summary>
        /// Copies the file's bytes, replacing the target.
        /// </summary>
        public static void CopyTo(this Java.IO.File source, Java.IO.File target)
        {
            File.Copy(source.AbsolutePath, target.AbsolutePath, true);
        }
    }
}
