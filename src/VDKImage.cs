using System;

namespace EmuDisk
{
    /// <summary>
    /// A floppy image made of a header that starts with 'd' 'k' followed by raw sectors of 256
    /// bytes, 18 a track, stored track by track and side by side within each track.
    /// </summary>
    class VDKImage : RawDiskImage, IDiskImage
    {
        private int headerLength = 12;

        private int physicalHeads = 1;
        private int physicalTracks = 35;
        private int physicalSectors = 18;
        private int physicalSectorSize = 256;
        private int interleave = 4;
        private bool rsdosMode = false;

        public VDKImage(string Filename)
            : base(Filename)
        {
            // Header: 0-1 'd' 'k', 2-3 header length little-endian, 4 version, 5 compatible
            // version, 6 source id, 7 source version, 8 tracks, 9 sides, 10 flags, 11 name
            // length.
            byte[] header = ReadBytes(0, 12);
            if (header[0] != 'd' || header[1] != 'k')
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }

            headerLength = header[2] | header[3] << 8;
            physicalTracks = header[8];
            physicalHeads = header[9];
        }

        public VDKImage(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            CreateDisk(Filename, Heads, Tracks, Sectors, SectorSize);
        }

        public int PhysicalHeads
        {
            get { return physicalHeads; }
            set { physicalHeads = value; }
        }

        public int PhysicalTracks
        {
            get { return physicalTracks; }
        }

        public int PhysicalSectors
        {
            get { return physicalSectors; }
        }

        public int PhysicalSectorSize
        {
            get { return physicalSectorSize; }
        }

        public int Interleave
        {
            get { return interleave; }
            set { interleave = value; }
        }

        public int PartitionOffset
        {
            // This format has no partitions, so the offset always reads 0 and writes are ignored.
            get { return 0; }
            set { }
        }

        public int ImagePartitionOffset
        {
            get { return 0; }
        }

        public int Partitions
        {
            get { return 0; }
        }

        public bool IsPartitioned
        {
            get { return false; }
            set { }
        }

        public bool IsHD
        {
            get { return false; }
        }

        public bool RSDOSMode
        {
            get { return rsdosMode; }
            set { rsdosMode = value; }
        }

        public byte[] ReadSector(int Head, int Track, int Sector)
        {
            return ReadBytes(SectorOffset(Head, Track, Sector), PhysicalSectorSize);
        }

        public void WriteSector(int Head, int Track, int Sector, byte[] SectorData)
        {
            // Longer data is cut to one sector; shorter data leaves the rest of the sector
            // unchanged.
            WriteBytes(SectorOffset(Head, Track, Sector), SectorData.Subset(0, Math.Min(SectorData.Length, PhysicalSectorSize)));
        }

        public void FormatSector(int Head, int Track, int Sector, byte FillByte)
        {
            byte[] SectorData = (new byte[PhysicalSectorSize]).Initialize(FillByte);
            WriteSector(Head, Track, Sector, SectorData);
        }

        public void CreateDisk(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            physicalHeads = Heads;
            physicalTracks = Tracks;
            physicalSectors = Sectors;
            physicalSectorSize = SectorSize;
            headerLength = 12;

            Create(Filename, headerLength + Heads * Tracks * Sectors * SectorSize);
            WriteBytes(0, new byte[] { (byte)'d', (byte)'k', (byte)headerLength, 0, 0x10, 0x10, 0, 0, (byte)Tracks, (byte)Heads, 0, 0 });
        }

        public override string ToString()
        {
            return "CoCo VDK disk image ({0} format)";
        }

        private int SectorOffset(int Head, int Track, int Sector)
        {
            // Sectors are numbered from 1; with 2 sides, side 1 of a track follows side 0.
            return headerLength + ((Track * PhysicalHeads + Head) * PhysicalSectors + Sector - 1) * PhysicalSectorSize;
        }
    }
}
