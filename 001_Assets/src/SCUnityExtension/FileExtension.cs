/*
 * Static path and folder helpers over System.IO. They extract names from slash-separated paths,
 * scan folders with a filter that reports each file relative to a root, and clean or copy folder
 * contents recursively. Backslashes are turned into forward slashes before paths are split.
 * ScanFolder and CopyFolder call themselves for each subfolder.
 */
using System;
using System.IO;

namespace DALRITRO.UnityExtention
{
    /// <summary>
    /// Extension of Unity FileStream
    /// </summary>
    public static class FileExtension
    {
        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static string GetFileName(string filePath, string fileType = "")
        {
            // 获取文件名
            int nIndex = filePath.LastIndexOf('/');
            // With no '/' LastIndexOf gives -1 and the whole path is kept. Example:
            // "Assets/ui/icon.png" with ".png" gives "icon", and with no type gives "icon.png".
            string strFileName = filePath.Substring(nIndex + 1);
            // 获取不带后缀的文件名
            // Mono's LastIndexOf("") is the last index, .NET's the length: the whole name either way
            nIndex = fileType.Length == 0 ? strFileName.Length : strFileName.LastIndexOf(fileType);
            // A type not found in the name leaves the name unchanged.
            strFileName = nIndex == -1 ? strFileName : strFileName.Substring(0, nIndex);
            return strFileName;
        }

        /// <summary>
        /// Gets the name of the file without bundle suffix.
        /// </summary>
        /// <returns>The file name without bundle suffix.</returns>
        /// <param name="bundleName">Bundle name.</param>
        public static string GetAssetNameFromBundleName(this string bundleName)
        {
            // Cuts at the last bundle suffix, then drops folders, so "ui/icon.assetbundle" gives
            // "icon". A name without the suffix only loses its folders.
            int nIndex = bundleName.LastIndexOf(UnityExtensionSpec.BUNDLESUFFIX);
            string fileName = nIndex == -1 ? bundleName : bundleName.Substring(0, nIndex);
            nIndex = fileName.LastIndexOf('/');
            fileName = fileName.Substring(nIndex + 1);
            return fileName;
        }

        /// <summary>
        /// 从起始目录开始遍历子目录
        /// </summary>
        /// <param name="folderPath">the argument folder starts of</param>
        /// <param name="rootFolder">root folder to locate asset path</param>
        /// <param name="args">额外参数1</param>
        public static void ScanFolder(string folderPath, string rootFolder, Predicate<string> filter, Action<string, string, object[]> call, params object[] args)
        {
            rootFolder = rootFolder.Replace('\\', '/');

            string[] folders = Directory.GetDirectories(folderPath);
            foreach (string path in folders)
            {
                // A true filter result excludes the entry. Excluded folders are not entered, and
                // the same test skips files below.
                if (!filter(path))
                {
                    ScanFolder(path, rootFolder, filter, call, args);
                }
            }

            string[] files = Directory.GetFiles(folderPath);
            int rootLength = rootFolder.Length;
            foreach (string path in files)
            {
                if (filter(path))
                {
                    continue;
                }
                string eftpath = path.Replace('\\', '/');
                int nIndex = eftpath.IndexOf(rootFolder);
                eftpath = eftpath.Substring(nIndex + rootLength);
                call(rootFolder, eftpath, args);
            }
        }

        /// <summary>
        /// 删除子项目
        /// </summary>
        public static void CleanFolder(string folderPath)
        {
            // Removes everything inside the folder but keeps the folder itself; a missing folder
            // is a no-op.
            if (Directory.Exists(folderPath))
            {
                DirectoryInfo di = new DirectoryInfo(folderPath);
                FileSystemInfo[] fileInfos = di.GetFileSystemInfos();
                foreach (var item in fileInfos)
                {
                    if (item is DirectoryInfo)
                    {
                        DirectoryInfo info = new DirectoryInfo(item.FullName);
                        info.Delete(true);
                    }
                    else
                    {
                        File.Delete(item.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// 拷贝文件夹里面文件到另外一个文件夹
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="dstFolder"></param>
        /// <param name="excludeFolders"></param>
        public static void CopyFolder(string srcFolder, string dstFolder, params string[] excludeFolders)
        {
            // dstFolder is joined to names by plain concatenation, so it must end with '/'. The
            // recursive call supplies that for subfolders.
            if (!Directory.Exists(dstFolder))
            {
                Directory.CreateDirectory(dstFolder);
            }

            string[] folders = Directory.GetDirectories(srcFolder);
            foreach (string path in folders)
            {
                string subFolder = path.Replace('\\', '/');
                string folderName = subFolder.Substring(subFolder.LastIndexOf('/') + 1);
                // filter exclude folders
                bool bCopy = true;
                // Exclusion compares the bare folder name and is passed down, so a matching name
                // is skipped at any depth.
                foreach (string folder in excludeFolders)
                {
                    if (folder == folderName)
                    {
                        bCopy = false;
                        break;
                    }
                }
                if (bCopy)
                {
                    CopyFolder(subFolder + '/', dstFolder + folderName + '/', excludeFolders);
                }
            }

            string[] files = Directory.GetFiles(srcFolder);
            foreach (string path in files)
            {
                string file = path.Replace('\\', '/');
                string file_name = file.Substring(file.LastIndexOf('/') + 1);
                // File.Copy without an overwrite flag throws if the destination file already
                // exists.
                File.Copy(file, dstFolder + file_name);
            }
        }
    }

}
