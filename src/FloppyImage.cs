namespace EmuDisk
{
    /// <summary>
    /// Base of the images that are formatted a whole track at a time.
    /// </summary>
    abstract class FloppyImage : RawDiskImage
    {
        public FloppyImage()
        {
        }

        public FloppyImage(string Filename)
            : base(Filename)
        {
        }

        /// <summary>
        /// Lays out one track; TrackData holds the track's sectors one after another.
        /// </summary>
        public abstract void WriteTrack(int Head, int Track, byte[] TrackData);
    }
}
