/*
 * Path helpers for comparing folders regardless of trailing separators and letter case, and for
 * deleting files that may be read-only.
 */
namespace InsMan.Cmn
{
    public static class File
    {
        /// <summary>
        /// 同じフォルダか(末尾の区切り、大文字小文字は問わない)
        /// </summary>
        public static bool IsSameDir(string dir1, string dir2)
        {
            // GetFullPath resolves relative paths against the current folder, so "C:\App\" and
            // "c:\app" end as equal strings.
            string FullDir(string dir) => System.IO.Path.GetFullPath(dir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            return string.Equals(FullDir(dir1), FullDir(dir2), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 読み取り専用でも消す。ないファイルはそのまま
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                // File.Delete refuses read-only files, so the attribute is cleared first.
                System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(filePath);
            }
        }
    }
}
