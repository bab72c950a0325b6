/*
 * Declares the file-system operations performed on a disk image: reading directories and files,
 * and writing, saving, deleting, renaming and setting attributes on entries. Every write and
 * directory operation takes an LSN along with the entry. Label, size and free space are exposed as
 * properties.
 */
namespace EmuDisk
{
    /// <summary>
    /// A file system on a disk image, as the disk viewer uses it.
    /// </summary>
    interface IImageFormat
    {
        /// <summary>
        /// ShowDisk reads this image's Filename for the window title and its IsPartitioned flag.
        /// </summary>
        IDiskImage DiskImage { get; set; }
        bool IsOS9 { get; }
        string DiskLabel { get; }
        int FreeSpace { get; }
        int DiskSpace { get; }
        int LogicalSectorSize { get; }
        int DefaultSectorAllocation { get; }

        Directory GetDirectory(int LSN);
        byte[] GetFile(DirectoryEntry File);
        void PutFile(int LSN, DirectoryEntry File, byte[] FileData);
        void SaveFile(int LSN, DirectoryEntry File, byte[] FileData);
        void DeleteFile(int LSN, DirectoryEntry File);
        void RenameFile(int LSN, DirectoryEntry File, string NewName);
        void SetFileAttr(int LSN, DirectoryEntry File);
        void CreateDirectory(int LSN, DirectoryEntry DirEntry);
        void DeleteDirectory(int LSN, DirectoryEntry DirEntry);
        void RenameDirectory(int LSN, DirectoryEntry DirEntry, string NewName);
    }
}
