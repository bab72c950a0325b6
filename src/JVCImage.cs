/*
 * Opens and creates JVC disk images, where a header of up to five bytes may precede raw sector
 * data stored track by track and, within each track, head by head. The opening constructor takes
 * the header length from the file length, reads the geometry from that header, derives the track
 * count from the remaining size, and treats short images as 35 tracks. ReadSector and WriteSector
 * use the same offset formula. CreateDisk writes the shortest header that still records every
 * non-default field.
 */
using System;
using System.Collections;

namespace EmuDisk
{
    class JVCImage : RawDiskImage, IDiskImage
    {
        /// <summary>
        /// Null when the image has no header. Its length is where sector data starts for ReadSector
        /// and WriteSector.
        /// </summary>
        private byte[] header = null;

        /// <summary>
        /// These defaults describe a header-less image: one head, 18 sectors of 256 bytes, first
        /// sector ID 1 and attribute flag 0. CreateDisk leaves out header bytes that match them.
        /// </summary>
        private int physicalHeads = 1;
        private int physicalTracks = 35;
        private int physicalSectors = 18;
        private int physicalSectorSize = 256;
        private int interleave = 4;
        private bool rsdosMode = false;

        private int firstSectorID = 1;
        private int sectorAttributeFlag = 0;

        public JVCImage(string Filename)
            : base(Filename)
        {
            // Try to read the header
            int headerLength = Length % 256;
            // Sector data is taken to fill whole 256-byte blocks, so any remainder is the header.
            // For example, a 161282-byte file has a 2-byte header.
            if (headerLength > 0)
            {
                header = ReadBytes(0, headerLength);

                // Header bytes are positional: byte 0 is sectors per track, 1 is heads, 2 is the
                // size code, 3 is the first sector ID and 4 is the attribute flag. A sixth byte
                // makes the image rejected.
                for (int i = 0; i < headerLength; i++)
                {
                    switch (i)
                    {
                        case 0:
                            physicalSectors = header[i];
                            if (PhysicalSectors < 1)
                            {
                                CloseDisk();
                                throw new DiskImageFormatException();
                            }
                            break;
                        case 1:
                            physicalHeads = header[i];
                            if (PhysicalHeads < 1)
                            {
                                CloseDisk();
                                throw new DiskImageFormatException();
                            }
                            break;
                        case 2:
                            // A code of 0 gives 128 bytes, 1 gives 256, 2 gives 512 and 3 gives
                            // 1024.
                            physicalSectorSize = 128 << header[i];
                            if (PhysicalSectorSize < 0)
                            {
                                CloseDisk();
                                throw new DiskImageFormatException();
                            }
                            break;
                        case 3:
                            firstSectorID = header[i];
                            break;
                        case 4:
                            sectorAttributeFlag = header[i];
                            break;
                        default:
                            CloseDisk();
                            throw new DiskImageFormatException();
                    }
                }
            }

            // Integer division drops any partial track. For example, 161280 data bytes with 18
            // sectors of 256 bytes on one head give 161280 / 4608 / 1 = 35.
            physicalTracks = (Length - headerLength) / (PhysicalSectors * PhysicalSectorSize) / PhysicalHeads;
            if (PhysicalTracks < 1)
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }

            if ((Length - headerLength) % PhysicalSectorSize != 0)
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }

            IsPartitioned = false;
            PartitionOffset = 0;

            // A shorter image is raised to 35 tracks, and Length is set to match. For example, one
            // head with 18 sectors of 256 bytes gives the header length plus 161280.
            if (PhysicalTracks < 35)
            {

                physicalTracks = 35;
                Length = headerLength + PhysicalTracks * PhysicalHeads * PhysicalSectors * PhysicalSectorSize;

            }
        }

        public JVCImage(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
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

        /// <summary>
        /// No partitions exist here: these members report 0 or false, and their setters discard the
        /// value.
        /// </summary>
        public int PartitionOffset
        {
            get { return 0; }
            set { }
        }
        public int ImagePartitionOffset
        {
            get { return 0; }
        }
        public int Partitions
        {
            get
            {
                return 0;
            }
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
            int headerLength = 0;
            if (header != null)
                headerLength = header.Length;

            // The offset skips the header, then whole tracks across all heads, then earlier heads,
            // then sectors counted from 1 whatever firstSectorID is. For example, with two heads,
            // 18 sectors of 256 bytes and no header, head 1 track 2 sector 3 gives 18432 + 4608 +
            // 512 = 23552.
            int start = headerLength + Track * PhysicalHeads * PhysicalSectors * PhysicalSectorSize + Head * physicalSectors * PhysicalSectorSize + (Sector - 1) * PhysicalSectorSize;

            return ReadBytes(start, PhysicalSectorSize);
        }

        public void WriteSector(int Head, int Track, int Sector, byte[] SectorData)
        {
            int headerLength = 0;
            if (header != null)
                headerLength = header.Length;

            int start = headerLength + Track * PhysicalHeads * PhysicalSectors * PhysicalSectorSize + Head * physicalSectors * PhysicalSectorSize + (Sector - 1) * PhysicalSectorSize;

            // Oversized data is cut to one sector so it cannot run into the next sector. Shorter
            // data is written as given and covers only its own length.
            if (SectorData.Length > PhysicalSectorSize)
            {
                byte[] newSectorData = (new byte[PhysicalSectorSize]).Initialize(0);
                Array.Copy(SectorData, 0, newSectorData, 0, PhysicalSectorSize);
                SectorData = newSectorData;
            }

            WriteBytes(start, SectorData);
        }

        public void FormatSector(int Head, int Track, int Sector, byte FillByte)
        {
            byte[] SectorData = (new byte[PhysicalSectorSize]).Initialize(FillByte);
            WriteSector(Head, Track, Sector, SectorData);
        }

        public void CreateDisk(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            // Geometry must be set before the header is built, because the field count below
            // compares it with the defaults. firstSectorID and sectorAttributeFlag keep their
            // current values.
            physicalHeads = Heads;
            physicalTracks = Tracks;
            physicalSectors = Sectors;
            physicalSectorSize = SectorSize;

            IsPartitioned = false;
            PartitionOffset = 0;


            int headerLength = 0;

            // Header fields are positional, so every field up to the last non-default one is written
            int sizeCode = 0;
            while (sizeCode < 3 && (128 << sizeCode) < PhysicalSectorSize) sizeCode++;
            // sizeCode is the smallest code up to 3 whose size reaches PhysicalSectorSize, so 256
            // gives 1 and 512 gives 2. Each later test overwrites fieldCount, so it ends as one
            // past the last non-default field. For example, 18 sectors, 2 heads and 256 bytes give
            // 2, and the header is {18, 2}.
            int fieldCount = 0;
            if (PhysicalSectors != 18) fieldCount = 1;
            if (PhysicalHeads != 1) fieldCount = 2;
            if (sizeCode != 1) fieldCount = 3;
            if (firstSectorID != 1) fieldCount = 4;
            if (sectorAttributeFlag != 0) fieldCount = 5;

            // Populate header
            ArrayList arrayHeader = new ArrayList();
            if (fieldCount > 0) arrayHeader.Add((byte)PhysicalSectors);
            if (fieldCount > 1) arrayHeader.Add((byte)PhysicalHeads);
            if (fieldCount > 2) arrayHeader.Add((byte)sizeCode);
            if (fieldCount > 3) arrayHeader.Add((byte)firstSectorID);
            if (fieldCount > 4) arrayHeader.Add((byte)sectorAttributeFlag);
            if (arrayHeader.Count > 0) header = (byte[])arrayHeader.ToArray(typeof(byte));
            else header = null;

            if (header != null)
                headerLength = header.Length;

            // The file is sized for the header plus data, then the header goes at offset 0. For
            // example, the two-byte header above with 35 tracks gives 2 + 2*35*18*256 = 322562
            // bytes.
            Create(Filename, headerLength + Heads * Tracks * Sectors * SectorSize);

            if (headerLength > 0)
                WriteBytes(0, header);
        }

        public override string ToString()
        {
            return "CoCo JVC disk image ({0} format)";
        }
    }
}
