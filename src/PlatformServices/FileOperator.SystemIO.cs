/*
 * Implements the core file service over System.IO, and adds breadth-first recursive listing plus a
 * recursive directory copy built on it. Recursive listings walk a queue of directories and yield
 * the entries of each one in turn, lazily. RecursiveCopy relies on the directory listing to
 * recreate the tree and copies each level's files as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VectorEditor.Core.Service;
using FileAttributes = System.IO.FileAttributes;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class FileOperator : IFileOperator
    {
        public char DirectorySeparatorChar => Path.DirectorySeparatorChar;

        public void CreateDirectory(string dirPath)
        {
            Directory.CreateDirectory(dirPath);
        }

        public Stream CreateFileReadStream(string path)
        {
            // The file must already exist, and the stream is read-only.
            return new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        }

        public Stream CreateFileWriteStream(string path, Core.Service.FileMode mode)
        {
            // Only the mode is mapped. Create truncates or creates the file, and every other mode
            // opens an existing file.
            return new FileStream(path, Conversions.FileMode(mode), System.IO.FileAccess.Write);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public bool DirectoryExists(string dirPath)
        {
            return Directory.Exists(dirPath);
        }

        public IEnumerable<string> EnumerateDirectories(string dirPath, bool recursive = false)
        {
            if (recursive) return EnumerateDirectoriesRecursive(dirPath);
            return Directory.EnumerateDirectories(dirPath);
        }

        /// <summary>
        /// Yields the subdirectories of every directory reached, level by level, but never the
        /// starting directory itself.
        /// </summary>
        private IEnumerable<string> EnumerateDirectoriesRecursive(string dirPath)
        {
            Queue<string> dirs = new Queue<string>();
            dirs.Enqueue(dirPath);

            while (dirs.Count > 0)
            {
                var dir = dirs.Dequeue();

                // Errors while listing subdirectories are swallowed, so that directory's children
                // are not queued. The listing below runs outside the try.
                try
                {
                    foreach (var subDir in Directory.GetDirectories(dir))
                    {
                        dirs.Enqueue(subDir);
                    }
                }
                catch { }

                foreach (var subDir in Directory.EnumerateDirectories(dir))
                {
                    yield return subDir;
                }
            }
        }

        public IEnumerable<string> EnumerateFiles(string dirPath, bool recursive)
        {
            if (recursive) return EnumerateFilesRecursive(dirPath);
            return Directory.EnumerateFiles(dirPath);
        }

        /// <summary>
        /// Visits directories in the same breadth-first order as the directory walk. Files in the
        /// start directory come first, then those of its children, and so on.
        /// </summary>
        private IEnumerable<string> EnumerateFilesRecursive(string dirPath)
        {
            Queue<string> dirs = new Queue<string>();
            dirs.Enqueue(dirPath);

            while (dirs.Count > 0)
            {
                var dir = dirs.Dequeue();

                try
                {
                    foreach (var subDir in Directory.GetDirectories(dir))
                    {
                        dirs.Enqueue(subDir);
                    }
                }
                catch { }

                foreach (var file in Directory.EnumerateFiles(dir))
                {
                    yield return file;
                }
            }


        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public bool IsDirectory(string path)
        {
            var attributes = File.GetAttributes(path);
            // Tests the directory flag. For a path that does not exist, GetAttributes throws
            // instead of returning false.
            return (attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public void Move(string srcPath, string destPath)
        {
            File.Move(srcPath, destPath);
        }

        public void Copy(string srcPath, string destPath)
        {
            // With no overwrite argument, an existing destination makes File.Copy throw.
            File.Copy(srcPath, destPath);
        }

        public void RemoveFileAttribute(string path, Core.Service.FileAttributes attribute)
        {
            FileAttributes attributes = File.GetAttributes(path);
            FileAttributes newAttributes;
            // Hidden is the only supported attribute. Any other value throws ArgumentException
            // before the file is touched.
            switch (attribute)
            {
                case Core.Service.FileAttributes.Hidden:
                    newAttributes = attributes & ~FileAttributes.Hidden;
                    break;

                default:
                    throw new ArgumentException(String.Format("Unknown file attribute {0}", attribute));
            }
            File.SetAttributes(path, newAttributes);
        }

        public void SetFileAttribute(string path, Core.Service.FileAttributes attribute)
        {
            FileAttributes attributes = File.GetAttributes(path);
            FileAttributes newAttributes;
            switch(attribute)
            {
                case Core.Service.FileAttributes.Hidden:
                    newAttributes = attributes | FileAttributes.Hidden;
                    break;

                default:
                    throw new ArgumentException(String.Format("Unknown file attribute {0}", attribute));
            }
            File.SetAttributes(path, newAttributes);
        }

        public void RecursiveCopy(string srcDir, string destDir)
        {
            // Copying into an existing directory is refused, so the copy never merges into an
            // existing tree.
            if(Directory.Exists(destDir))
            {
                throw new ArgumentException(String.Format("Destination directory {0} already exists.", destDir));
            }

            foreach (var dir in EnumerateDirectories(srcDir, true))
            {
                // Example: srcDir "/a/src" and dir "/a/src/x/y" give "x/y", which combined with
                // destDir "/b" gives "/b/x/y".
                var relativeDirPath = dir.Substring(srcDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var destDirPath = Path.Combine(destDir, relativeDirPath);
                // Directory.CreateDirectory also creates any missing parents, so the order in
                // which directories arrive does not matter.
                CreateDirectory(destDirPath);

                foreach (var file in EnumerateFiles(dir, false))
                {
                    var destFilePath = Path.Combine(destDirPath, Path.GetFileName(file));
                    File.Copy(file, destFilePath);
                }
            }

            // The destination root is created here when the source has no subdirectories.
            // Otherwise the loop above has already made it through a child path.
            if (!Directory.Exists(destDir)) CreateDirectory(destDir);
            foreach(var file in EnumerateFiles(srcDir, false))
            {
                var destFilePath = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFilePath);
            }
        }
    }
}
