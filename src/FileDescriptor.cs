/*
 * Turns a 256-byte OS-9 file descriptor sector into fields and back. ToByteArray writes the same
 * offsets the sector constructor reads, so a round trip keeps every byte the fields cover. The
 * sector constructor chains to the parameterless one so that all 48 segment objects exist before
 * they are filled. A new descriptor holds all zeros.
 */
namespace EmuDisk
{
    /// <summary>
    /// An OS-9 file descriptor sector: 0 attributes, 1-2 owner, 3-7 modified date, 8 link count,
    /// 9-12 size, 13-15 created date, 16-255 segment list of 48 x (3-byte LSN, 2-byte sector
    /// count). Numbers are big-endian.
    /// </summary>
    class FileDescriptor
    {
        public int ATTR = 0;
        public int Owner = 0;
        public byte[] ModifiedDate = new byte[5];
        public int LinkCount = 0;
        public int Size = 0;
        public byte[] CreatedDate = new byte[3];
        public FileSegment[] SegmentList = new FileSegment[48];

        public FileDescriptor()
        {
            for (int i = 0; i < SegmentList.Length; i++)
                SegmentList[i] = new FileSegment();
        }

        /// <summary>
        /// Sector needs at least 256 bytes, because the last segment reads up to offset 255 by
        /// direct index.
        /// </summary>
        public FileDescriptor(byte[] Sector)
            : this()
        {
            ATTR = Sector[0];
            // Big-endian, so bytes 0x01 0x02 give 258.
            Owner = (Sector[1] << 8) + Sector[2];
            ModifiedDate = Sector.Subset(3, 5);
            LinkCount = Sector[8];
            Size = (Sector[9] << 24) + (Sector[10] << 16) + (Sector[11] << 8) + Sector[12];
            CreatedDate = Sector.Subset(13, 3);

            for (int i = 0; i < SegmentList.Length; i++)
            {
                // Each entry takes 5 bytes, so entry 47 starts at 16 + 47 * 5 = 251 and ends at
                // 255.
                int offset = 16 + i * 5;
                SegmentList[i].LSN = (Sector[offset] << 16) + (Sector[offset + 1] << 8) + Sector[offset + 2];
                SegmentList[i].Sectors = (Sector[offset + 3] << 8) + Sector[offset + 4];
            }
        }

        public byte[] ToByteArray()
        {
            byte[] result = new byte[256];

            result[0] = (byte)ATTR;
            result[1] = (byte)(Owner >> 8);
            result[2] = (byte)(Owner & 0xFF);
            // A date array shorter than its slot leaves the rest of the slot zero.
            result.Replace(3, ModifiedDate);
            // Only the low byte of the link count is kept.
            result[8] = (byte)LinkCount;
            result[9] = (byte)(Size >> 24);
            result[10] = (byte)((Size >> 16) & 0xFF);
            result[11] = (byte)((Size >> 8) & 0xFF);
            result[12] = (byte)(Size & 0xFF);
            result.Replace(13, CreatedDate);

            for (int i = 0; i < SegmentList.Length; i++)
            {
                int offset = 16 + i * 5;
                result[offset] = (byte)(SegmentList[i].LSN >> 16);
                result[offset + 1] = (byte)((SegmentList[i].LSN >> 8) & 0xFF);
                result[offset + 2] = (byte)(SegmentList[i].LSN & 0xFF);
                result[offset + 3] = (byte)(SegmentList[i].Sectors >> 8);
                result[offset + 4] = (byte)(SegmentList[i].Sectors & 0xFF);
            }

            return result;
        }
    }
}
