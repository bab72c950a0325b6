using System;

namespace EmuDisk
{
    /// <summary>
    /// A hard-disk image of raw 256-byte sectors with no header. It may hold an OS-9 disk at
    /// its start, followed by RS-DOS partitions of 35 tracks of 18 sectors each.
    /// </summary>
    class VHDImage : RawDiskImage, IDiskImage
    {
        private const int partitionLength = 35 * 18 * 256;

        private int physicalHeads = 1;
        private int physicalTracks = 35;
        private int physicalSectors = 18;
        private int physicalSectorSize = 256;
        private int interleave = 4;
        private bool rsdosMode = false;
        private int partitionOffset = 0;
        private int imagePartitionOffset = 0;

        public VHDImage(string Filename)
            : base(Filename)
        {
            // The geometry comes from LSN0 when it describes an OS-9 disk that fits in the file,
            // else one head of 18 sectors a track. RS-DOS partitions start just past the OS-9
            // disk, or at the start when there is none.
            byte[] LSN0 = ReadBytes(0, PhysicalSectorSize);
            int total = LSN0[0] << 16 | LSN0[1] << 8 | LSN0[2];
            int sectors = LSN0[17] << 8 | LSN0[18];
            int heads = ((LSN0[16] & 0x01) > 0) ? 2 : 1;
            if (total > 0 && sectors > 0 && total % (sectors * heads) == 0 && (long) total * PhysicalSectorSize <= Length)
            {
                physicalSectors = sectors;
                physicalHeads = heads;
                physicalTracks = total / sectors / heads;
                imagePartitionOffset = total * PhysicalSectorSize;
            }
            else
                physicalTracks = Length / (PhysicalSectors * PhysicalSectorSize);
        }

        public VHDImage(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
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
            // Added to the byte offset of every sector.
            get { return partitionOffset; }
            set { partitionOffset = value; }
        }

        public int ImagePartitionOffset
        {
            get { return imagePartitionOffset; }
        }

        public int Partitions
        {
            // The highest partition number: the whole partitions that fit, less one.
            get { return Math.Max(0, (Length - ImagePartitionOffset) / partitionLength - 1); }
        }

        public bool IsPartitioned
        {
            get { return (Length - ImagePartitionOffset) / partitionLength > 0; }
            set { }
        }

        public bool IsHD
        {
            get { return true; }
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
            partitionOffset = 0;
            imagePartitionOffset = 0;

            Create(Filename, Heads * Tracks * Sectors * SectorSize);
        }

        public override string ToString()
        {
            return "CoCo VHD disk image ({0} format)";
        }

        private int SectorOffset(int Head, int Track, int Sector)
        {
            // An RS-DOS partition is one head of 18 sectors of 256 bytes, whatever the geometry.
            if (RSDOSMode)
                return PartitionOffset + (Track * 18 + Sector - 1) * 256;
            return PartitionOffset + ((Track * PhysicalHeads + Head) * PhysicalSectors + Sector - 1) * PhysicalSectorSize;
        }
    }
}
