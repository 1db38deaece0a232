/*
 * Copies an embedded resource of the entry assembly, rather than this library, to a file and
 * replaces any existing file; resourceName must exist in that assembly.
 */
namespace InsMan.Cmn
{
    public static class ResourceExtractor
    {
        /// <summary>
        /// 起動したプログラムに埋め込まれたリソースをファイルに書き出す
        /// </summary>
        public static void ExtractResourceToFile(string resourceName, string filePath)
        {
            using (var resource = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream(resourceName))
            using (var file = System.IO.File.Create(filePath))
            {
                resource.CopyTo(file);
            }
        }
    }
}
