/*
 * Wraps another disk image and passes its geometry, flags and sector calls straight through,
 * adding only a current-partition selector. Choosing a partition sets the wrapped image's
 * PartitionOffset, so later reads and writes depend on how that image applies the offset.
 */
namespace EmuDisk
{
	class PartitionImage : IDiskImage
	{
		private IDiskImage image;
		private int currentPartition = 0;

		public PartitionImage(IDiskImage image)
		{
			this.image = image;
		}

		public int PhysicalHeads
		{
			get { return image.PhysicalHeads; }
			set { image.PhysicalHeads = value; }
		}

		public int PhysicalTracks
		{
			get { return image.PhysicalTracks; }
		}

		public int PhysicalSectors
		{
			get { return image.PhysicalSectors; }
		}

		public int PhysicalSectorSize
		{
			get { return image.PhysicalSectorSize; }
		}

		public int Interleave
		{
			get { return image.Interleave; }
			set { image.Interleave = value; }
		}

		public int PartitionOffset
		{
			get { return image.PartitionOffset; }
			set { image.PartitionOffset = value; }
		}

		public int ImagePartitionOffset
		{
			get { return image.ImagePartitionOffset; }
		}

		public int Partitions
		{
			get
			{
				// Reports one more than the wrapped image, which accounts for index 0, the choice
				// that sets no offset.
				return image.Partitions + 1;
			}
		}

		public bool IsPartitioned
		{
			get { return image.IsPartitioned; }
			set { image.IsPartitioned = value; }
		}

		public bool IsHD
		{
			get { return image.IsHD; }
		}

		public bool RSDOSMode
		{
			get { return image.RSDOSMode; }
			set { image.RSDOSMode = value; }
		}
		public string Filename
		{
			get { return image.Filename; }
		}

		public int CurrentPartition {
			get { return currentPartition; }
			set {
				currentPartition = value;
				if (value == 0)
				{
					PartitionOffset = 0;
				}
				else
				{
					// Partition n starts at ImagePartitionOffset plus n-1 blocks of 35*18*256 =
					// 161280 bytes. For example, partition 3 gives ImagePartitionOffset + 322560.
					PartitionOffset = ImagePartitionOffset + (value-1)*35*18*256;
				}
			}
		}
		
		public byte[] ReadSector(int Head, int Track, int Sector)
		{
			return image.ReadSector(Head, Track, Sector);			
		}

		public void WriteSector(int Head, int Track, int Sector, byte[] SectorData)
		{
			image.WriteSector(Head, Track, Sector, SectorData);			
		}

		public void FormatSector(int Head, int Track, int Sector, byte FillByte)
		{
			image.FormatSector(Head, Track, Sector, FillByte);
		}

		public void CreateDisk(string Filename, int Heads, int Tracks, int Sectors, int SectorSize)
		{
			image.CreateDisk(Filename, Heads, Tracks, Sectors, SectorSize);
		}
		
		public void CloseDisk()
		{
			image.CloseDisk();
		}

		public override string ToString()
		{
			return image.ToString();
		}
	}
}
