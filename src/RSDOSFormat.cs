using System;

namespace EmuDisk
{
    // RS-DOS Disk
    class RSDOSFormat : IImageFormat
    {
        private IDiskImage disk;

        public RSDOSFormat(IDiskImage Disk)
        {
            disk = Disk;
        }

        public RSDOSFormat(IDiskImage Disk, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            disk = Disk;
        }

        public IDiskImage DiskImage
        {
            get { return disk; }
            set { disk = value; }
        }

        public bool IsOS9 { get { return false; } }
        public string DiskLabel { get { return ""; } }
        public int FreeSpace { get { return 0; } }
        public int DiskSpace { get { return 0; } }
        public int LogicalSectorSize { get { return 256; } }
        public int DefaultSectorAllocation { get { return 0; } }

        public Directory GetDirectory(int LSN) { throw new NotImplementedException(); }
        public byte[] GetFile(DirectoryEntry File) { throw new NotImplementedException(); }
        public void PutFile(int LSN, DirectoryEntry File, byte[] FileData) { throw new NotImplementedException(); }
        public void SaveFile(int LSN, DirectoryEntry File, byte[] FileData) { throw new NotImplementedException(); }
        public void DeleteFile(int LSN, DirectoryEntry File) { throw new NotImplementedException(); }
        public void RenameFile(int LSN, DirectoryEntry File, string NewName) { throw new NotImplementedException(); }
        public void SetFileAttr(int LSN, DirectoryEntry File) { throw new NotImplementedException(); }
        public void CreateDirectory(int LSN, DirectoryEntry DirEntry) { }
        public void DeleteDirectory(int LSN, DirectoryEntry DirEntry) { }
        public void RenameDirectory(int LSN, DirectoryEntry DirEntry, string NewName) { }
    }
}
