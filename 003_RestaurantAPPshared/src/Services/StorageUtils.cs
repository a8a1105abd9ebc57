/*
 * File helpers that address each file by root, folder and file name. The root defaults to the
 * local application data folder. Each public method catches every exception and reports failure
 * only through its result: an empty list, Stream.Null, null, or no effect for the void writers and
 * the delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Xamarin.Essentials;

namespace StorageUtils
{
    public static class StorageUtils
    {
        /// <summary>
        /// Returns the full paths produced by Directory.GetFiles, not bare file names. A missing
        /// folder or any error gives an empty list.
        /// </summary>
        public static List<string> GetFileNamesInFolder(string folderName, string rootPath = null)
        {
            try
            {
                var path = Path.Combine(GetRootFolder(rootPath), folderName);

                if (!Directory.Exists(path))
                {
                    return new List<string>();
                }

                var files = Directory.GetFiles(path);

                if (files == null || !files.Any())
                {
                    return new List<string>();
                }

                return files.ToList();
            }
            catch (Exception ex)
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// The caller owns the returned FileStream and must dispose it. A missing folder gives
        /// Stream.Null. A missing file in an existing folder makes OpenRead throw, which also ends
        /// in Stream.Null.
        /// </summary>
        public static Stream ReadFileInFolder(string fileName, string folderName, string rootPath = null)
        {
            try
            {
                var path = GetFileInFolder(fileName, folderName, rootPath);

                if (string.IsNullOrWhiteSpace(path))
                {
                    return Stream.Null;
                }

                return File.OpenRead(path);
            }
            catch (Exception ex)
            {
                return Stream.Null;
            }
        }
        /// <summary>
        /// null covers a missing folder, a missing file and a read error alike.
        /// </summary>
        public static string ReadFileTextInFolder(string fileName, string folderName, string rootPath = null)
        {
            try
            {
                var path = GetFileInFolder(fileName, folderName, rootPath);

                if (string.IsNullOrWhiteSpace(path))
                {
                    return null;
                }

                return File.ReadAllText(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the folder if needed and appends the bytes to any existing file instead of
        /// replacing it.
        /// </summary>
        public static void WriteFileInFolder(byte[] fileContent, string fileName, string folderName, string rootPath = null)
        {
            try
            {
                var folder = Path.Combine(GetRootFolder(rootPath), folderName);
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, fileName);

                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                using (var stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // Seeking to the end makes this an append. Without it, OpenOrCreate would
                    // overwrite from the start and leave any longer old tail in place.
                    stream.Position = stream.Length;

                    if (stream.CanWrite)
                    {
                        stream.WriteAsync(fileContent, 0, fileContent.Length).Wait();
                    }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Unlike WriteFileInFolder, this replaces the whole file with the text.
        /// </summary>
        public static void WriteFileTextInFolder(string fileText, string fileName, string folderName, string rootPath = null)
        {
            try
            {
                var path = Path.Combine(GetRootFolder(rootPath), folderName);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                File.WriteAllText(Path.Combine(path, fileName), fileText);
            }
            catch (Exception)
            { }
        }

        public static void DeleteFileInFolder(string fileName, string folderName, string rootPath = null)
        {
            try
            {
                // Returns quietly when the folder is missing. File.Delete itself does not throw
                // for a missing file.
                var path = GetFileInFolder(fileName, folderName, rootPath);

                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                File.Delete(path);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// A null or whitespace path selects LocalApplicationData, and any other value is used as
        /// given.
        /// </summary>
        public static string GetRootFolder(string path = null)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            return path;
        }

        /// <summary>
        /// Checks only that the folder exists, so the returned path may name a file that does not
        /// exist.
        /// </summary>
        private static string GetFileInFolder(string fileName, string folderName, string rootPath = null)
        {
            try
            {
                var path = Path.Combine(GetRootFolder(rootPath), folderName);

                if (!Directory.Exists(path))
                {
                    return null;
                }

                return Path.Combine(path, fileName);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
