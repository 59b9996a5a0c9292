/*
 * Lists the current subject's recordings from a Playback folder under the working directory.
 */
using System.IO;
using System.Linq;

namespace Ixdelin.Util
{
    /// <summary>
    /// 录制文件(回放)所在的文件夹, 每个科目一个子文件夹。
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// Computed once, when the class is first used; later directory changes don't move it.
        /// </summary>
        public static string FilePath = Path.Combine(Directory.GetCurrentDirectory(), "Playback");

        /// <summary>
        /// 当前科目(Playback_Settings.subjectName)文件夹里的文件, 按文件名排序; 文件夹不存在时为 null。
        /// </summary>
        public static FileInfo[] GetFilesByDir()
        {
            var folder = new DirectoryInfo(Path.Combine(FilePath, Playback_Settings.Instance.subjectName));
            if (!folder.Exists)
            {
                return null;
            }

            // In ordinal order, file10 sorts before file9.
            return folder.GetFiles().OrderBy(f => f.Name, System.StringComparer.Ordinal).ToArray();
        }
    }
}
