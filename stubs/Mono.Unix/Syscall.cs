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
        S_IXOTH = 0x0001, S_IWOTH = 0x0002, S_IROTH = 0x0004,
        S_IXGRP = 0x0008, S_IWGRP = 0x0010, S_IRGRP = 0x0020,
        S_IXUSR = 0x0040, S_IWUSR = 0x0080, S_IRUSR = 0x0100,
    }

    [Flags]
    public enum FileAccessPermissions : uint
    {
        OtherExecute = 0x0001, OtherWrite = 0x0002, OtherRead = 0x0004,
        GroupExecute = 0x0008, GroupWrite = 0x0010, GroupRead = 0x0020,
        UserExecute = 0x0040, UserWrite = 0x0080, UserRead = 0x0100,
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
