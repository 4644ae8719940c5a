using System;
using System.IO;

namespace AiSpaceHome.Utilities
{
    /// <summary>
    /// Static helpers for files under the per-user AppData folders. Every method except CopyFolder
    /// catches its own exceptions, so callers get no error signal beyond console or log output.
    /// </summary>
    public sealed class AppDataDirManager
    {
        private static readonly string TAG = "[AppDataFolderManager]";

        public enum SubDirType
        {
            Local,      // Contains application data that is local to the current computer. (%USERPROFILE%\AppData\Local)
            LocalLow,   // Contains less-sensitive application data that is local to the current computer. (%USERPROFILE%\AppData\LocalLow)
            Roaming,    // Contains application data that is roaming in a networked environment(%USERPROFILE%\AppData\Roaming)
            None
        };

        /// <summary>
        /// Get the path of the sub directory of the folder typ
        /// </summary>
        /// <param name="folderType">Enum SubDirType</param>
        /// <returns>Return the path of the root folder</returns>
        private static string GetSubDirPath(SubDirType folderType)
        {
            switch (folderType)
            {
                case SubDirType.Local:
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                case SubDirType.LocalLow:
                    // SpecialFolder has no LocalLow entry, so it is built as a sibling of Local,
                    // and the ".." is left in the path, e.g. "...\AppData\Local\..\LocalLow".
                    return Path.Combine(GetSubDirPath(SubDirType.Local), "..", "LocalLow");
                case SubDirType.Roaming:
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get the path of file or folder in the app data directory
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="paths">file or folder without root path, i.e. Alririo\Intelligence Launcher\filename.txt</param>
        /// <returns>Return the path of file or folder in the app data directory</returns>
        public static string PathOf(SubDirType subDirType, params string[] paths)
        {
            // The parts are joined first, then put under the root. A rooted element in paths
            // replaces everything before it.
            return Path.Combine(GetSubDirPath(subDirType), Path.Combine(paths));
        }

        /// <summary>
        /// Write sting to file in the app data folder
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="text">Text to write</param>
        /// <param name="paths">Sting array of path</param>
        public static void WriteFile(SubDirType subDirType, string text, params string[] paths)
        {
            try
            {
                // Creating the file first also creates any missing folders, which WriteAllText
                // would not do.
                if (!IsFileExists(subDirType, paths))
                {
                    CreateFile(subDirType, paths);
                }
                File.WriteAllText(PathOf(subDirType, paths), text);
            }
            catch (Exception e)
            {
                // Unlike the other methods here, failures go to Logger rather than the console.
                Logger.LogException(TAG+" Write file error", e);
            }
        }

        /// <summary>
        /// Append the text to exist file
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="text">Text to append</param>
        /// <param name="paths">Sting array of path</param>
        public static void AppendFile(SubDirType subDirType, string text, params string[] paths)
        {
            try
            {
                if (!IsFileExists(subDirType, paths))
                {
                    CreateFile(subDirType, paths);
                }

                    // Text is added at the end. An existing file is never truncated here.
                    File.AppendAllText(PathOf(subDirType, paths), text);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{TAG}, AppendFile(), error {e}");
            }
        }

        /// <summary>
        /// Clear the exist file
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="paths">Sting array of path</param>
        public static void ClearFile(SubDirType subDirType, params string[] paths)
        {
            Console.WriteLine(TAG+", ClearFile(), Start to clear file.");
            // A missing file is created first, so a successful call always leaves an empty file.
            WriteFile(subDirType, string.Empty, paths);
        }

        /// <summary>
        /// Delete the file in app data directory 
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="paths">Sting array of path</param>
        public static void DeleteFile(SubDirType subDirType, params string[] paths)
        {
            try
            {
                // A missing file is not an error for File.Delete. A missing folder throws and is
                // only written to the console.
                File.Delete(PathOf(subDirType, paths));
            }
            catch (Exception e)
            {
                Console.WriteLine($"{TAG}, DeleteFile(), error {e}");
            }
        }

        /// <summary>
        /// Create the file in app dirtory manager
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="paths">Sting array of path</param>
        public static void CreateFile(SubDirType subDirType, params string[] paths)
        {
            try
            {
                var fullPath = PathOf(subDirType, paths);
                Console.WriteLine(TAG + ", CreateFile(), fullPath: " + fullPath);

                // The folder part is everything in fullPath before the last occurrence of the last
                // element, e.g. {"a", "b", "f.txt"} under Local gives "...\Local\a\b\".
                var fileName = paths[paths.Length-1];
                var folders = fullPath.Substring(0, fullPath.LastIndexOf(fileName));
                Console.WriteLine(TAG + ", CreateFile(), dirs: " + fullPath + ", file: " + fileName);

                Directory.CreateDirectory(folders);

                // File.Create truncates an existing file. The stream is closed at once so later
                // writes can open the file.
                var fs = File.Create(fullPath);
                fs.Flush();
                fs.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine($"{TAG}, CreateFile(), error {e}");
            }
        }

        /// <summary>
        /// Copy the source file to dest directory
        /// Run Setup will trigger this function
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="sourcePath">Source path of the file</param>
        /// <param name="destPath">Dest path in dest directory</param>
        public static void CopyFile(SubDirType subDirType, string sourcePath, params string[] destPath)
        {
            try
            {
                var dTargetPath = PathOf(subDirType, destPath);
                // This copy does not overwrite. An existing destination file or a missing
                // destination folder throws, and the error is only written to the console.
                File.Copy(sourcePath, dTargetPath);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{TAG}, CopyAppData(), failed, Error: {e}");
            }
        }

        /// <summary>
        /// Copy the source folder to dest folder
        /// Run Setup will trigger this function
        /// </summary>
        /// <param name="sourceFolder">Source folder path</param>
        /// <param name="destinationFolder">Destination folder path</param>
        public static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            // Make sure destination folder exists
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // Copy whole sub files
            foreach (var file in Directory.GetFiles(sourceFolder))
            {
                // Only top-level files are copied. Subfolders are skipped, same-named files are
                // overwritten, and errors reach the caller.
                var fileName = Path.GetFileName(file);
                var destFile = Path.Combine(destinationFolder, fileName);
                File.Copy(file, destFile, true);
            }
        }

        /// <summary>
        /// Check if a file exists in the app data dirry
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="paths">Sting array of path</param>
        /// <returns></returns>
        public static bool IsFileExists(SubDirType subDirType, params string[] paths)
        {
            try
            {
                // Same path rule as PathOf. Any exception counts as not found.
                var fullPath = Path.Combine(GetSubDirPath(subDirType), Path.Combine(paths));
                return File.Exists(fullPath);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{TAG}, IsFileExists(), error {e}");
                return false;
            }
        }

        /// <summary>
        /// Check if a file is empty in the app data dirry
        /// </summary>
        /// <param name="subDirType">Enum SubDirType</param>
        /// <param name="paths">Sting array of path</param>
        /// <returns></returns>
        public static bool IsFileEmpty(SubDirType subDirType, params string[] paths)
        {
            try
            {
                var fullPath = Path.Combine(GetSubDirPath(subDirType), Path.Combine(paths));

                if (!IsFileExists(subDirType, paths))
                {
                    // A missing file counts as empty, while a read error returns false.
                    return true;
                }

                // Whitespace-only content counts as not empty.
                return string.IsNullOrEmpty(File.ReadAllText(fullPath));
            }
            catch (Exception e)
            {
                Console.WriteLine($"{TAG}, IsFileEmpty(), error {e}");
                return false;
            }
        }
    }
}
