/*
 * Contract for a disk image addressed by head, track and sector, exposing its physical geometry,
 * interleave and partition settings, plus operations to read, write, format, create and close the
 * disk.
 */
namespace EmuDisk
{
    interface IDiskImage
    {
        string Filename { get; }
        int PhysicalHeads { get; set; }
        int PhysicalTracks { get; }
        int PhysicalSectors { get; }
        int PhysicalSectorSize { get; }
        int Interleave { get; set; }
        int PartitionOffset { get; set; }
        int ImagePartitionOffset { get; }
        int Partitions { get; }
        bool IsPartitioned { get; set; }
        bool IsHD { get; }
        bool RSDOSMode { get; set; }

        /// <summary>
        /// Sector contents travel as byte arrays, while FormatSector takes a single fill byte
        /// instead of a buffer.
        /// </summary>
        byte[] ReadSector(int Head, int Track, int Sector);
        void WriteSector(int Head, int Track, int Sector, byte[] SectorData);
        void FormatSector(int Head, int Track, int Sector, byte FillByte);
        void CreateDisk(string Filename, int Head, int Track, int Sector, int SectorSize);
        void CloseDisk();
    }
}
