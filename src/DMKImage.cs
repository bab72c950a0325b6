using System;

namespace EmuDisk
{
    /// <summary>
    /// A floppy image stored as raw double-density tracks behind a 16-byte header; each track
    /// starts with a table of 64 pointers to the ID address marks of its sectors.
    /// </summary>
    class DMKImage : FloppyImage, IDiskImage
    {
        private const int headerLength = 16;
        private const int tableLength = 128;

        private int physicalHeads = 1;
        private int physicalTracks = 35;
        private int physicalSectors = 18;
        private int physicalSectorSize = 256;
        private int interleave = 4;
        private bool rsdosMode = false;

        private int trackLength = 0x1900;

        public DMKImage(string Filename)
            : base(Filename)
        {
            // Header: 0 write protect (0x00 or 0xFF), 1 tracks, 2-3 track length little-endian,
            // 4 options (bit 4 single sided).
            byte[] header = ReadBytes(0, headerLength);
            physicalTracks = header[1];
            trackLength = header[2] | header[3] << 8;
            physicalHeads = ((header[4] & 0x10) > 0) ? 1 : 2;

            if ((header[0] != 0x00 && header[0] != 0xFF) || PhysicalTracks < 1 || trackLength <= tableLength || Length != headerLength + PhysicalTracks * PhysicalHeads * trackLength)
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }

            // Sectors per track are the ID address marks on track 0; the sector size comes from
            // the size code of the first one.
            byte[] track = ReadBytes(headerLength, trackLength);
            physicalSectors = 0;
            while (physicalSectors < 64 && IDAM(track, physicalSectors) > 0)
                physicalSectors++;

            if (PhysicalSectors < 1 || IDAM(track, 0) + 4 >= trackLength)
            {
                CloseDisk();
                throw new DiskImageFormatException();
            }

            physicalSectorSize = 128 << (track[IDAM(track, 0) + 4] & 0x03);
        }

        public DMKImage(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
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
            // A sector that is not on the track reads as zeros.
            byte[] track = ReadBytes(TrackOffset(Head, Track), trackLength);
            int size;
            int data = FindSector(track, Sector, out size);
            if (data < 0)
                return new byte[PhysicalSectorSize];

            return track.Subset(data, size);
        }

        public void WriteSector(int Head, int Track, int Sector, byte[] SectorData)
        {
            // The data goes over the sector's old contents, only what fits; the data CRC is
            // worked out again over the three 0xA1, the mark and the new data. A sector that is
            // not on the track is not written.
            int start = TrackOffset(Head, Track);
            byte[] track = ReadBytes(start, trackLength);
            int size;
            int data = FindSector(track, Sector, out size);
            if (data < 0)
                return;

            byte[] field = track.Subset(data - 4, size + 6);
            field.Replace(4, SectorData.Subset(0, Math.Min(SectorData.Length, size)));
            SetCRC(field, size + 4);
            WriteBytes(start + data, field.Subset(4, size + 2));
        }

        public void FormatSector(int Head, int Track, int Sector, byte FillByte)
        {
            byte[] SectorData = (new byte[PhysicalSectorSize]).Initialize(FillByte);
            WriteSector(Head, Track, Sector, SectorData);
        }

        public override void WriteTrack(int Head, int Track, byte[] TrackData)
        {
            // The pointer table, then per sector: 12 x 0x00, 3 x 0xA1, 0xFE, track, side,
            // sector, size code, CRC, 22 x 0x4E, 12 x 0x00, 3 x 0xA1, 0xFB, data, CRC,
            // 24 x 0x4E; 0x4E fills the rest. Sectors are numbered 1 to n in order.
            byte[] track = new byte[trackLength].Initialize(0x4E);
            track.Replace(0, new byte[tableLength]);

            int sizeCode = 0;
            while (sizeCode < 3 && (128 << sizeCode) < PhysicalSectorSize) sizeCode++;

            int pos = tableLength;
            for (int s = 0; s < TrackData.Length / PhysicalSectorSize; s++)
            {
                track.Replace(pos, new byte[12]);
                pos += 12;
                byte[] id = { 0xA1, 0xA1, 0xA1, 0xFE, (byte)Track, (byte)Head, (byte)(s + 1), (byte)sizeCode, 0, 0 };
                SetCRC(id, 8);
                track.Replace(pos, id);
                // Pointers hold the offset of the 0xFE byte, bit 15 set for double density.
                track[s * 2] = (byte)((pos + 3) & 0xFF);
                track[s * 2 + 1] = (byte)(((pos + 3) >> 8) | 0x80);
                pos += id.Length + 22;

                track.Replace(pos, new byte[12]);
                pos += 12;
                byte[] field = new byte[PhysicalSectorSize + 6];
                field.Replace(0, new byte[] { 0xA1, 0xA1, 0xA1, 0xFB });
                field.Replace(4, TrackData.Subset(s * PhysicalSectorSize, PhysicalSectorSize));
                SetCRC(field, PhysicalSectorSize + 4);
                track.Replace(pos, field);
                pos += field.Length + 24;
            }

            WriteBytes(TrackOffset(Head, Track), track);
        }

        public void CreateDisk(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
        {
            physicalHeads = Heads;
            physicalTracks = Tracks;
            physicalSectors = Sectors;
            physicalSectorSize = SectorSize;
            trackLength = 0x1900;

            Create(Filename, headerLength + Heads * Tracks * trackLength);

            byte[] header = new byte[headerLength];
            header[1] = (byte)Tracks;
            header[2] = (byte)(trackLength & 0xFF);
            header[3] = (byte)(trackLength >> 8);
            header[4] = (byte)((Heads == 1) ? 0x10 : 0x00);
            WriteBytes(0, header);

            byte[] blank = new byte[Sectors * SectorSize];
            for (int t = 0; t < Tracks; t++)
                for (int h = 0; h < Heads; h++)
                    WriteTrack(h, t, blank);
        }

        public override string ToString()
        {
            return "CoCo DMK disk image ({0} format)";
        }

        private int TrackOffset(int Head, int Track)
        {
            // Tracks are stored track 0 side 0, track 0 side 1, track 1 side 0, ...
            return headerLength + (Track * PhysicalHeads + Head) * trackLength;
        }

        private static int IDAM(byte[] Track, int Index)
        {
            // Offset of the 0xFE byte of the Index-th ID address mark; 0 ends the table.
            return (Track[Index * 2] | Track[Index * 2 + 1] << 8) & 0x3FFF;
        }

        private static int FindSector(byte[] Track, int Sector, out int Size)
        {
            // Follows the pointer table to the ID whose sector field matches, then looks past
            // the ID CRC for the 0xA1 0xFB (or 0xF8, deleted) data mark. Returns the offset of
            // the data in the track, or -1.
            Size = 0;
            for (int i = 0; i < 64; i++)
            {
                int id = IDAM(Track, i);
                if (id == 0)
                    break;
                if (Track[id + 3] != Sector)
                    continue;

                Size = 128 << (Track[id + 4] & 0x03);
                for (int p = id + 7; p < id + 60 && p + Size + 2 < Track.Length; p++)
                {
                    if (Track[p] == 0xA1 && (Track[p + 1] == 0xFB || Track[p + 1] == 0xF8))
                        return p + 2;
                }
            }
            return -1;
        }

        private static void SetCRC(byte[] Data, int Count)
        {
            // CRC-16 CCITT (polynomial 0x1021, start 0xFFFF) over the first Count bytes, stored
            // big-endian right after them.
            int crc = 0xFFFF;
            for (int i = 0; i < Count; i++)
            {
                crc ^= Data[i] << 8;
                for (int b = 0; b < 8; b++)
                    crc = ((crc & 0x8000) != 0) ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            Data[Count] = (byte)(crc >> 8);
            Data[Count + 1] = (byte)(crc & 0xFF);
        }
    }
}
