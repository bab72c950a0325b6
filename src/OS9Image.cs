using System;

namespace EmuDisk
{
    /// <summary>
    ///     Class representing a raw OS-9 format disk image.
    /// </summary>
    internal class OS9Image : RawDiskImage, IDiskImage
    {
        private int physicalHeads = 1;
        private int physicalTracks = 35;
        private int physicalSectors = 18;
        private int physicalSectorSize = 256;
        private int interleave = 4;
        private bool rsdosMode = false;


        /// <summary>
        ///     Create a new instance of the OS9Image class, using the specified file.
        /// </summary>
        /// <param name="Filename">
        ///     Image Filename.
        /// </param>
        public OS9Image(string Filename) : base(Filename)
        {
            // Fixed values
            physicalHeads = 1;
            physicalTracks = 35;
            physicalSectors = 18;
            physicalSectorSize = 256;

            // Validate image based on first sector
            byte[] FirstSector = ReadBytes(0, PhysicalSectorSize);
            // The first three bytes of sector 0 hold the total sector count, big-endian, so at
            // most 0xFFFFFF sectors.
            int TotalSectors = FirstSector[0] << 16 | FirstSector[1] << 8 | FirstSector[2];
            // Bytes 17-18 give sectors per track, big-endian; a zero value is no OS-9 disk.
            physicalSectors = FirstSector[17] << 8 | FirstSector[18];
            if (PhysicalSectors == 0)
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }
            // Only bit 0 of byte 16 is used: set means two heads, clear means one.
            physicalHeads = ((FirstSector[16] & 0x01) > 0) ? 2 : 1;
            // Integer division drops any remainder, e.g. 630 sectors at 18 per track and 1 head
            // gives 35 tracks, but 631 also gives 35.
            physicalTracks = TotalSectors / PhysicalSectors / PhysicalHeads;

            // Rejects images whose total is not an exact multiple of heads times sectors, catching
            // the remainder lost above.
            if (TotalSectors != (PhysicalHeads * PhysicalTracks * PhysicalSectors))
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }
        }

        /// <summary>
        ///     Create a new instance of the OS9Image class, with the specified image file and geometry.
        /// </summary>
        /// <param name="Filename">
        ///     Image Filename.
        /// </param> 
        /// <param name="Heads">
        ///     Number of heads.
        /// </param>
        /// <param name="Tracks">
        ///     Number of tracks.
        /// </param>
        /// <param name="Sectors">
        ///     Number of sectors per track.
        /// </param>
        /// <param name="SectorSize">
        ///     Size of each sector.
        /// </param>
        public OS9Image(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            CreateDisk(Filename, Heads, Tracks, Sectors, SectorSize);
        }


        /// <summary>
        ///     Get/set the number of heads on the physical disk.
        /// </summary>
        public int PhysicalHeads
        {
            // The setter ignores its value; the head count only changes through the constructor or
            // CreateDisk.
            get { return physicalHeads; }
            set { }
        }


        /// <summary>
        ///     Get the number of tracks on the disk.
        /// </summary>
        public int PhysicalTracks
        {
            get { return physicalTracks; }
        }


        /// <summary>
        ///     Get the number of sectors on the disk.
        /// </summary>
        public int PhysicalSectors
        {
            get { return physicalSectors; }
        }


        /// <summary>
        ///     Get the physical size of each sector.
        /// </summary>
        public int PhysicalSectorSize
        {
            get { return physicalSectorSize; }
        }


        /// <summary>
        ///     The interleave between sectors on a physical track.
        /// </summary>
        public int Interleave
        {
            get { return interleave; }
            set { interleave = value; }
        }


        /// <summary>
        ///     The size of the boot track.
        /// </summary>
        public int PartitionOffset
        {
            // This image type has no boot-track offset, so this always returns 0 and assignments
            // are ignored.
            get { return 0; }
            set { }
        }

        /// <summary>
        ///     The size of the boot track.
        /// </summary>
        public int ImagePartitionOffset
        {
            get { return 0; }
        }

        /// <summary>
        ///     The number of partitions located on the disk.
        /// </summary>
        public int Partitions
        {
            get { return 0; }
        }

        /// <summary>
        ///     True if the image is partitioned, otherwise false.
        /// </summary>
        public bool IsPartitioned
        {
            get { return false; }
            set { }
        }

        /// <summary>
        ///     True if the image is an Hard Disk Image
        /// </summary>
        public bool IsHD
        {
            get { return false; }
        }

        /// <summary>
        ///     True if the image is for RSDOS (soft header) mode
        /// </summary>
        public bool RSDOSMode
        {
            get { return rsdosMode; }
            set { rsdosMode = value; }
        }


        /// <summary>
        ///     Read a physical sector from the disk.
        /// </summary>
        /// <param name="Head">The physical head to read from.</param>
        /// <param name="Track">The physical track.</param>
        /// <param name="Sector">The physical sector.</param>
        public byte[] ReadSector(int Head, int Track, int Sector)
        {
            // Sectors are numbered from 1 and heads are interleaved per track, so with 2 heads, 18
            // sectors of 256 bytes, head 1 track 2 sector 3 starts at 2*2*18*256 + 1*18*256 +
            // 2*256 = 23552.
            int offset = (Track * PhysicalHeads * PhysicalSectors * PhysicalSectorSize) + (Head * physicalSectors * PhysicalSectorSize) + ((Sector - 1) * PhysicalSectorSize);
            return ReadBytes(offset, PhysicalSectorSize);
        }


        /// <summary>
        ///     Write a physical sector to the disk.
        /// </summary>
        /// <param name="Head">The physical head to write to.</param>
        /// <param name="Track">The physical track.</param>
        /// <param name="Sector">The physical sector.</param>
        /// <param name="SectorData">The physical sector data.</param>
        public void WriteSector(int Head, int Track, int Sector, byte[] SectorData)
        {
            // Same offset formula as ReadSector; both must change together or writes land in
            // different places than reads.
            int offset = (Track * PhysicalHeads * PhysicalSectors * PhysicalSectorSize) + (Head * physicalSectors * PhysicalSectorSize) + ((Sector - 1) * PhysicalSectorSize);
            // Data longer than a sector is cut to PhysicalSectorSize so it cannot spill into the
            // next sector; shorter data is written as is and leaves the rest of the sector
            // untouched.
            if (SectorData.Length > PhysicalSectorSize)
            {
                byte[] newSectorData = new byte[PhysicalSectorSize].Initialize(0x00);
                Array.Copy(SectorData, 0, newSectorData, 0, PhysicalSectorSize);
                SectorData = newSectorData;
            }
            WriteBytes(offset, SectorData);
        }


        /// <summary>
        ///     Format (fill) a sector with a given byte.
        /// </summary>
        /// <param name="Head">Head to format.</param>
        /// <param name="Track">Track to format.</param>
        /// <param name="Sector">Sector to format.</param>
        /// <param name="FillByte">Byte with which to fill the sector.</param>
        public void FormatSector(int Head, int Track, int Sector, byte FillByte)
        {
            // The buffer is exactly one sector long, so WriteSector writes it without trimming.
            byte[] newSector = new byte[PhysicalSectorSize].Initialize(FillByte);
            WriteSector(Head, Track, Sector, newSector);
        }


        /// <summary>
        ///     Create a new disk on an existing image.
        /// </summary>
        /// <param name="Filename">
        ///     Image Filename.
        /// </param>
        /// <param name="Heads">
        ///     Number of heads on the new disk.
        /// </param>
        /// <param name="Tracks">
        ///     Number of tracks on the new disk.
        /// </param>
        /// <param name="Sectors">
        ///     Number of sectors per track on the new disk.
        /// </param>
        /// <param name="SectorSize">
        ///     Size of each sector on the new disk.
        /// </param>

        public void CreateDisk(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            // The file size is the product of the geometry, e.g. 1*35*18*256 = 161280 bytes; the
            // int product can overflow for very large geometries.
            Create(Filename, Heads * Tracks * Sectors * SectorSize);
            // Geometry fields are set after Create, so the offsets in ReadSector and WriteSector
            // use the new layout from here on.
            physicalHeads = Heads;
            physicalTracks = Tracks;
            physicalSectors = Sectors;
            physicalSectorSize = SectorSize;
            IsPartitioned = false;
            PartitionOffset = 0;
        }


        public override string ToString()
        {
            // The placeholder is returned as literal text; nothing fills it in here.
            return "CoCo OS-9 disk image ({0} format)";
        }
    }
}
