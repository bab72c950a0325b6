namespace EmuDisk
{
    /// <summary>
    /// One run of sectors in an OS-9 file descriptor's segment list.
    /// </summary>
    class FileSegment
    {
        public int LSN = 0;
        public int Sectors = 0;
    }
}
