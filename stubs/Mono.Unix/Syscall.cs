// Stand-in for the Mono.Unix members that src/PlatformServices/FileOperator.cs calls. No served
// Mono.Posix/Mono.Unix package has Syscall.GetFileSystemEntryInfo/GetFilePermissions or
// Mono.Unix.FilePermissions, so the work is done through .NET's File.GetUnixFileMode/SetUnixFileMode.
using System;
using System.IO;

namespace Mono.Unix
{
    /// <summary>POSIX mode bits, as the octal values of sys/stat.h.</summary>
    [Flags]
    public enum FilePermissions : uint
    {
        S_IWUSR = 0x0080,
    }

    [Flags]
    public enum FileAccessPermissions : uint
    {
        OtherWrite = 0x0002, GroupWrite = 0x0010, UserWrite = 0x0080,
    }
}

namespace Mono.Unix.Native
{
    public struct Stat
    {
        public uint st_mode;
    }

    public static class Syscall
    {
        /// <summary>0 on success, -1 when the path does not exist.</summary>
        public static int GetFileSystemEntryInfo(string path, out Stat stat)
        {
            stat = default;
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return -1;
            }
            stat.st_mode = (uint)File.GetUnixFileMode(path);
            return 0;
        }

        public static int GetFilePermissions(string path, out FileAccessPermissions permissions)
        {
            int result = GetFileSystemEntryInfo(path, out Stat stat);
            permissions = (FileAccessPermissions)stat.st_mode;
            return result;
        }

        public static int chmod(string path, FileAccessPermissions mode)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return -1;
            }
            File.SetUnixFileMode(path, (UnixFileMode)mode);
            return 0;
        }
    }
}
