/*
 * Implements recursive delete, copy and permission changes for the shared file operator, using
 * Mono.Unix syscalls for stat and chmod. RecursiveMurder and RecursiveChmod throw when their Try
 * counterparts fail. Each Try method catches any exception and hands it back through its out
 * parameter. Before a tree is deleted, MakeDirFilesWritable adds write bits to every entry in it.
 */
using System;
using System.IO;
using Mono.Unix.Native;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class FileOperator : IFileOperator
    {
        public void RecursiveMurder(string path)
        {
            if (!TryRecursiveMurder(path, out _))
            {
                throw new Exception("Could not delete directory: " + path);
            }
        }

        /// <summary>
        /// A path that does not exist counts as success. Write bits are added throughout the tree
        /// first, so read-only entries do not stop Directory.Delete.
        /// </summary>
        public bool TryRecursiveMurder(string path, out Exception e)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    MakeDirFilesWritable(path);
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                e = ex;
                return false;
            }

            e = null;
            return true;
        }

        /// <summary>
        /// The destination ends up as a new, empty directory before anything is copied: an existing
        /// one is made writable, deleted with its contents and recreated. Files at this level are
        /// then copied, and subdirectories recurse through RecursiveCopy, whose exceptions are
        /// caught below and returned as false.
        /// </summary>
        public bool TryRecursiveCopy(string sourcePath, string destPath, out Exception e)
        {
            try
            {
                // Only a destination that already exists has permissions to set.
                if (Directory.Exists(destPath))
                {
                    MakeDirFilesWritable(destPath);
                }

                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                if (Directory.Exists(destPath))
                {
                    RecursiveMurder(destPath);
                    Directory.CreateDirectory(destPath);
                }

                Directory.CreateDirectory(destPath);

                foreach (var file in Directory.GetFiles(sourcePath))
                {
                    // Copying without overwrite works here because the destination directory was
                    // just emptied.
                    File.Copy(file, Path.Combine(destPath, Path.GetFileName(file)));
                }

                foreach (var directory in Directory.GetDirectories(sourcePath))
                {
                    RecursiveCopy(directory, Path.Combine(destPath, Path.GetFileName(directory)));
                }
            }
            catch (Exception ex)
            {
                e = ex;
                return false;
            }

            e = null;
            return true;
        }

        public void RecursiveChmod(string path, uint requiredPermissions)
        {
            if (!TryRecursiveChmod(path, requiredPermissions, out _))
            {
                throw new Exception("Could not change permissions of structures at " + path);
            }
        }

        /// <summary>
        /// requiredPermissions is a raw mode bit mask, such as 0x1B6 (octal 666: read and write for
        /// everyone). An entry that lacks any required bit gets the bits ORed into its current
        /// permissions; entries that already have all of them are left untouched.
        /// </summary>
        public bool TryRecursiveChmod(string path, uint requiredPermissions, out Exception e)
        {
            try
            {
                if (Mono.Unix.Native.Syscall.GetFileSystemEntryInfo(path, out Mono.Unix.Native.Stat dirStat) != 0)
                {
                    throw new Exception("Could not get info about " + path);
                }
                Mono.Unix.Native.Syscall.GetFilePermissions(path, out Mono.Unix.FileAccessPermissions flags);

                // Example: for a mode of 0644 and a required mask of 0666, 0644 & 0666 gives 0644,
                // which is not 0666, so chmod runs and the result is 0666.
                bool dirHasRequiredPermissions = (dirStat.st_mode & requiredPermissions) == requiredPermissions;

                if (!dirHasRequiredPermissions)
                {
                    Mono.Unix.Native.Syscall.chmod(path, flags | (Mono.Unix.FileAccessPermissions)requiredPermissions);
                }

                foreach (var file in Directory.GetFiles(path))
                {
                    if (Mono.Unix.Native.Syscall.GetFileSystemEntryInfo(file, out Mono.Unix.Native.Stat fileStat) != 0)
                    {
                        throw new Exception("Could not get info about " + path);
                    }
                    Mono.Unix.Native.Syscall.GetFilePermissions(file, out Mono.Unix.FileAccessPermissions fileFlags);

                    var fileHasRequiredPermissions = (fileStat.st_mode & requiredPermissions) == requiredPermissions;

                    if (!fileHasRequiredPermissions)
                    {
                        Mono.Unix.Native.Syscall.chmod(file, fileFlags | (Mono.Unix.FileAccessPermissions)requiredPermissions);
                    }
                }

                foreach (var dir in Directory.GetDirectories(path))
                {
                    // Subdirectories go through the throwing RecursiveChmod, so a failure lower in
                    // the tree is caught here and returned as false.
                    RecursiveChmod(dir, requiredPermissions);
                }
            }
            catch (Exception ex)
            {
                e = ex;
                return false;
            }

            e = null;
            return true;
        }

        /// <summary>
        /// Every entry under destination gets group and other write bits, and owner write where the
        /// owner lacked it; stat or chmod results are not checked.
        /// </summary>
        private void MakeDirFilesWritable(string destination)
        {
            Mono.Unix.Native.Syscall.GetFileSystemEntryInfo(destination, out Mono.Unix.Native.Stat dirStat);

            // S_IWUSR is the owner write bit. It is tested before the first chmod changes the
            // mode.
            var dirHasRequiredPermissions = (dirStat.st_mode & (uint)Mono.Unix.FilePermissions.S_IWUSR) == (uint)Mono.Unix.FilePermissions.S_IWUSR;

            Mono.Unix.Native.Syscall.GetFilePermissions(destination, out Mono.Unix.FileAccessPermissions flags);
            Mono.Unix.Native.Syscall.chmod(destination, flags | Mono.Unix.FileAccessPermissions.GroupWrite | Mono.Unix.FileAccessPermissions.OtherWrite);

            if (!dirHasRequiredPermissions)
            {
                // Both chmod calls start from the same flags, so this second call keeps group and
                // other write and adds owner write.
                Mono.Unix.Native.Syscall.chmod(destination, flags | Mono.Unix.FileAccessPermissions.UserWrite | Mono.Unix.FileAccessPermissions.GroupWrite | Mono.Unix.FileAccessPermissions.OtherWrite);
            }

            foreach (var file in Directory.GetFiles(destination))
            {
                Mono.Unix.Native.Syscall.GetFileSystemEntryInfo(file, out Mono.Unix.Native.Stat fileStat);

                var fileHasRequiredPermissions = (fileStat.st_mode & (uint)Mono.Unix.FilePermissions.S_IWUSR) == (uint)Mono.Unix.FilePermissions.S_IWUSR;

                Mono.Unix.Native.Syscall.GetFilePermissions(file, out Mono.Unix.FileAccessPermissions fileFlags);
                Mono.Unix.Native.Syscall.chmod(file, fileFlags | Mono.Unix.FileAccessPermissions.GroupWrite | Mono.Unix.FileAccessPermissions.OtherWrite);

                if (!fileHasRequiredPermissions)
                {
                    Mono.Unix.Native.Syscall.chmod(file, fileFlags | Mono.Unix.FileAccessPermissions.UserWrite | Mono.Unix.FileAccessPermissions.GroupWrite | Mono.Unix.FileAccessPermissions.OtherWrite);
                }
            }

            foreach (var dir in Directory.GetDirectories(destination))
            {
                MakeDirFilesWritable(dir);
            }
        }
    }
}
