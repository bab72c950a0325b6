using System;

namespace EmuDisk
{
    /// <summary>
    /// One file or folder in a directory; OS-9 and RS-DOS fill the fields they know.
    /// </summary>
    public class DirectoryEntry
    {
        public string Filename = "";
        public int LSN = 0;
        public int Size = 0;
        public bool isDirectory = false;
        public DateTime CreateDate = DateTime.Now;
        public DateTime ModifiedDate = DateTime.Now;
        public int LinkCount = 0;
        public string ATTR = "";
        public byte AttrByte = 0;
        public int Owner = 0;
        public int FileType = 0;
        public int AsciiFlag = 0;

        /// <summary>
        /// The 32-byte OS-9 directory record: the name in 29 bytes, then the LSN in 3 bytes,
        /// big-endian.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] result = new byte[32];
            result.Replace(0, Filename.ToTerminatedByteArray(29));
            result[29] = (byte)(LSN >> 16);
            result[30] = (byte)((LSN >> 8) & 0xFF);
            result[31] = (byte)(LSN & 0xFF);
            return result;
        }
    }
}
