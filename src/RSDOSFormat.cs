using System;
using System.Text;

namespace EmuDisk {
	// RS-DOS Disk
	class RSDOSFormat : IImageFormat {
		#region Private Properties
		private IDiskImage disk;
		private int tracks;

		// Track 17 holds the granule table in sector 2 and the directory in sectors 3-11
		private const int DirectoryTrack = 17;
		private const int GranuleSize = 9 * 256;
		#endregion

		#region Constructors
		public RSDOSFormat(IDiskImage Disk) {
			disk = Disk;
			// A partition is always 35 tracks of one head of 18 sectors, whatever the geometry of
			// the whole image
			disk.RSDOSMode = disk is PartitionImage;
			tracks = (disk is PartitionImage) ? 35 : disk.PhysicalTracks;
		}

		public RSDOSFormat(IDiskImage Disk, int Heads, int Tracks, int Sectors, int SectorSize) {
			disk = Disk;

			if (disk.IsPartitioned && disk is PartitionImage) {
				// Every partition is formatted as one head of 35 tracks of 18 sectors
				disk.RSDOSMode = true;
				tracks = 35;
				for (int p = 1; p <= disk.Partitions; p++) {
					((PartitionImage) disk).CurrentPartition = p;
					FormatDisk(1, 18);
				}
			} else {
				tracks = Tracks;
				FormatDisk(Heads, Sectors);
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Defines the disk field (mainly for IImageFormat)
		/// </summary>
		public IDiskImage DiskImage {
			get { return disk; }
			set { disk = value; }
		}

		/// <summary>
		/// RS-DOS disks are never OS-9 disks
		/// </summary>
		public bool IsOS9 {
			get { return false; }
		}

		/// <summary>
		/// RS-DOS disks have no label
		/// </summary>
		public string DiskLabel {
			get { return ""; }
		}

		/// <summary>
		/// Returns the free space of the disk, from the free granules in the granule table
		/// </summary>
		public int FreeSpace {
			get {
				byte[] table = ReadTable();
				int free = 0;

				for (int g = 0; g < Granules; g++)
					if (table[g] == 0xFF) free++;

				return free * GranuleSize;
			}
		}

		/// <summary>
		/// Returns the total space of the disk, all granules
		/// </summary>
		public int DiskSpace {
			get { return Granules * GranuleSize; }
		}

		/// <summary>
		/// Returns the logical sector size of the disk
		/// </summary>
		public int LogicalSectorSize {
			get { return 256; }
		}

		/// <summary>
		/// Returns the sectors of one granule
		/// </summary>
		public int DefaultSectorAllocation {
			get { return 9; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the directory of the disk
		/// </summary>
		/// <param name="LSN">Partition number on a partitioned image, else unused</param>
		/// <returns>A filled directory object, its LSN the partition number</returns>
		public Directory GetDirectory(int LSN) {
			SelectPartition(LSN);

			Directory dir = new Directory();
			dir.LSN = LSN;
			byte[] table = ReadTable();
			byte[] data = ReadDirectory();

			for (int i = 0; i < data.Length; i += 32) {
				// 0xFF ends the directory, 0x00 is a deleted entry
				if (data[i] == 0xFF) break;
				if (data[i] == 0) continue;

				// Every granule before the last is full; the last one gives its sector count, and
				// with no sectors used (0xC0) adds nothing
				int g = data[i + 13];
				int size = 0;
				while (table[g] < 0xC0) {
					size += GranuleSize;
					g = table[g];
				}
				if ((table[g] & 0x0F) > 0)
					size += ((table[g] & 0x0F) - 1) * 256 + (data[i + 14] << 8) + data[i + 15];

				DirectoryEntry de = new DirectoryEntry();
				de.Filename = EntryName(data, i);
				de.LSN = data[i + 13];
				de.Size = size;
				de.FileType = data[i + 11];
				de.AsciiFlag = data[i + 12];
				de.ATTR = GetAttr(de.FileType, de.AsciiFlag);
				dir.Add(de);
			}

			return dir;
		}

		/// <summary>
		/// Gets the file as a raw byte array
		/// </summary>
		/// <param name="File">Directory entry, its LSN the first granule</param>
		/// <returns>Byte Array of file data</returns>
		public byte[] GetFile(DirectoryEntry File) {
			byte[] table = ReadTable();
			byte[] data = new byte[File.Size];
			int g = File.LSN;

			for (int i = 0; i < data.Length; i += 256) {
				// The next granule of the chain starts after every 9 sectors
				int s = (i / 256) % 9;
				if (s == 0 && i > 0) g = table[g];

				data.Replace(i, disk.ReadSector(0, GranuleTrack(g), GranuleSector(g) + s));
			}

			return data;
		}

		/// <summary>
		/// Places the file on the disk, replacing a file of the same name
		/// </summary>
		/// <param name="LSN">Partition number on a partitioned image, else unused</param>
		/// <param name="File">Directory Entry (name, file type and ASCII flag)</param>
		/// <param name="FileData">File Data</param>
		public void PutFile(int LSN, DirectoryEntry File, byte[] FileData) {
			SelectPartition(LSN);

			byte[] table = ReadTable();
			byte[] dir = ReadDirectory();
			byte[] name = NameBytes(File.Filename);

			// A file of the same name gives up its granules and its entry
			int entry = FindEntry(dir, name);
			if (entry >= 0)
				FreeGranules(table, dir[entry + 13]);
			else {
				// Else the first deleted or never used entry
				for (int i = 0; i < dir.Length; i += 32) {
					if (dir[i] == 0 || dir[i] == 0xFF) {
						entry = i;
						break;
					}
				}
			}

			// Even an empty file takes one granule. Free granules nearest the directory track go
			// first (granules 33 and 34 border track 17, then 32 and 35, and so on), which keeps
			// track 0 free as long as possible.
			int count = Math.Max(1, (FileData.Length + GranuleSize - 1) / GranuleSize);
			int[] granules = new int[count];
			int found = 0;
			for (int d = 0; d < 2 * Granules && found < count; d++) {
				int g = (d % 2 == 0) ? 33 - d / 2 : 34 + d / 2;
				if (g >= 0 && g < Granules && table[g] == 0xFF) granules[found++] = g;
			}

			// Nothing is written unless the entry and every granule are found
			if (entry < 0 || found < count) throw new NotEnoughSpaceException();

			// The last granule holds 1 to 9 sectors, its last sector 1 to 256 bytes (0 only for
			// an empty file)
			int rest = FileData.Length - (count - 1) * GranuleSize;
			int sectors = Math.Max(1, (rest + 255) / 256);
			int lastBytes = rest - (sectors - 1) * 256;

			for (int k = 0; k < count; k++)
				table[granules[k]] = (byte) (k < count - 1 ? granules[k + 1] : 0xC0 + sectors);

			for (int i = 0; i < FileData.Length; i += 256) {
				int g = granules[i / GranuleSize];
				disk.WriteSector(0, GranuleTrack(g), GranuleSector(g) + (i / 256) % 9, FileData.Subset(i, 256));
			}

			// Entry: name, extension, file type, ASCII flag, first granule, bytes in the last
			// sector (big-endian), the rest zero
			byte[] record = new byte[32];
			record.Replace(0, name);
			record[11] = (byte) File.FileType;
			record[12] = (byte) File.AsciiFlag;
			record[13] = (byte) granules[0];
			record[14] = (byte) (lastBytes >> 8);
			record[15] = (byte) (lastBytes & 0xFF);
			dir.Replace(entry, record);

			WriteTable(table);
			WriteDirectory(dir);
		}

		/// <summary>
		/// Replaces the file's data on the disk
		/// </summary>
		/// <param name="LSN">Partition number on a partitioned image, else unused</param>
		/// <param name="File">Directory Entry</param>
		/// <param name="FileData">File Data</param>
		public void SaveFile(int LSN, DirectoryEntry File, byte[] FileData) {
			PutFile(LSN, File, FileData);
		}

		/// <summary>
		/// Deletes the file: frees its granules and marks its entry deleted
		/// </summary>
		/// <param name="LSN">Partition number on a partitioned image, else unused</param>
		/// <param name="File">Directory Entry</param>
		public void DeleteFile(int LSN, DirectoryEntry File) {
			SelectPartition(LSN);

			byte[] table = ReadTable();
			byte[] dir = ReadDirectory();
			int entry = FindEntry(dir, NameBytes(File.Filename));

			FreeGranules(table, dir[entry + 13]);
			dir[entry] = 0;

			WriteTable(table);
			WriteDirectory(dir);
		}

		/// <summary>
		/// Renames the file
		/// </summary>
		/// <param name="LSN">Partition number on a partitioned image, else unused</param>
		/// <param name="File">Directory Entry</param>
		/// <param name="NewName">New name, NAME.EXT</param>
		public void RenameFile(int LSN, DirectoryEntry File, string NewName) {
			SelectPartition(LSN);

			byte[] dir = ReadDirectory();
			dir.Replace(FindEntry(dir, NameBytes(File.Filename)), NameBytes(NewName));
			WriteDirectory(dir);
		}

		/// <summary>
		/// Writes the file type and ASCII flag of the entry to the disk
		/// </summary>
		/// <param name="LSN">Partition number on a partitioned image, else unused</param>
		/// <param name="File">Directory Entry</param>
		public void SetFileAttr(int LSN, DirectoryEntry File) {
			SelectPartition(LSN);

			byte[] dir = ReadDirectory();
			int entry = FindEntry(dir, NameBytes(File.Filename));
			dir[entry + 11] = (byte) File.FileType;
			dir[entry + 12] = (byte) File.AsciiFlag;
			WriteDirectory(dir);
		}

		/// <summary>
		/// RS-DOS has no folders: does nothing
		/// </summary>
		public void CreateDirectory(int LSN, DirectoryEntry DirEntry) {
		}

		/// <summary>
		/// RS-DOS has no folders: does nothing
		/// </summary>
		public void DeleteDirectory(int LSN, DirectoryEntry DirEntry) {
		}

		/// <summary>
		/// RS-DOS has no folders: does nothing
		/// </summary>
		public void RenameDirectory(int LSN, DirectoryEntry DirEntry, string NewName) {
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Returns the granule count: two a track, less the directory track
		/// </summary>
		private int Granules {
			get { return (tracks - 1) * 2; }
		}

		/// <summary>
		/// Fills every sector with 0xFF and writes an empty granule table
		/// </summary>
		/// <param name="Heads">Heads to fill</param>
		/// <param name="Sectors">Sectors per track</param>
		private void FormatDisk(int Heads, int Sectors) {
			for (int t = 0; t < tracks; t++)
				for (int h = 0; h < Heads; h++)
					for (int s = 1; s <= Sectors; s++)
						disk.FormatSector(h, t, s, 0xFF);

			// 0xFF for every free granule, 0 past the last; the directory stays 0xFF (empty)
			byte[] table = new byte[256];
			table.Replace(0, new byte[Granules].Initialize(0xFF));
			WriteTable(table);
		}

		/// <summary>
		/// Selects the partition on a partitioned image
		/// </summary>
		/// <param name="Partition">Partition number</param>
		private void SelectPartition(int Partition) {
			if (disk is PartitionImage) ((PartitionImage) disk).CurrentPartition = Partition;
		}

		/// <summary>
		/// Returns the track of a granule: two a track, skipping the directory track
		/// </summary>
		private int GranuleTrack(int Granule) {
			return Granule / 2 + (Granule >= DirectoryTrack * 2 ? 1 : 0);
		}

		/// <summary>
		/// Returns the first sector of a granule: 1 for the first half of the track, 10 for the second
		/// </summary>
		private int GranuleSector(int Granule) {
			return 1 + 9 * (Granule % 2);
		}

		private byte[] ReadTable() {
			return disk.ReadSector(0, DirectoryTrack, 2);
		}

		private void WriteTable(byte[] Table) {
			disk.WriteSector(0, DirectoryTrack, 2, Table);
		}

		/// <summary>
		/// Reads the 9 directory sectors, 72 entries of 32 bytes
		/// </summary>
		private byte[] ReadDirectory() {
			byte[] data = new byte[9 * 256];
			for (int s = 0; s < 9; s++)
				data.Replace(s * 256, disk.ReadSector(0, DirectoryTrack, 3 + s));
			return data;
		}

		private void WriteDirectory(byte[] Data) {
			for (int s = 0; s < 9; s++)
				disk.WriteSector(0, DirectoryTrack, 3 + s, Data.Subset(s * 256, 256));
		}

		/// <summary>
		/// Frees every granule of a chain in the table
		/// </summary>
		/// <param name="Table">The granule table</param>
		/// <param name="Granule">First granule of the chain</param>
		private void FreeGranules(byte[] Table, int Granule) {
			while (Table[Granule] < 0xC0) {
				int next = Table[Granule];
				Table[Granule] = 0xFF;
				Granule = next;
			}
			Table[Granule] = 0xFF;
		}

		/// <summary>
		/// Finds the entry with the given 11 name and extension bytes
		/// </summary>
		/// <returns>The entry's offset in the directory, -1 when there is none</returns>
		private int FindEntry(byte[] Dir, byte[] Name) {
			for (int i = 0; i < Dir.Length; i += 32) {
				if (Dir[i] == 0xFF) break;
				if (Dir[i] == 0) continue;

				int c = 0;
				while (c < 11 && Dir[i + c] == Name[c]) c++;
				if (c == 11) return i;
			}
			return -1;
		}

		/// <summary>
		/// Splits a name at its last dot into the 8 name and 3 extension bytes, space padded and cut
		/// </summary>
		/// <param name="Filename">Name, NAME.EXT</param>
		/// <returns>11 bytes</returns>
		private byte[] NameBytes(string Filename) {
			int dot = Filename.LastIndexOf('.');
			string name = (dot < 0) ? Filename : Filename.Substring(0, dot);
			string ext = (dot < 0) ? "" : Filename.Substring(dot + 1);
			return Encoding.ASCII.GetBytes(name.PadRight(8).Substring(0, 8) + ext.PadRight(3).Substring(0, 3));
		}

		/// <summary>
		/// Returns NAME.EXT of an entry without padding, NAME alone when the extension is blank
		/// </summary>
		private string EntryName(byte[] Dir, int Offset) {
			string name = Encoding.ASCII.GetString(Dir, Offset, 8).TrimEnd(' ');
			string ext = Encoding.ASCII.GetString(Dir, Offset + 8, 3).TrimEnd(' ');
			return (ext.Length > 0) ? name + "." + ext : name;
		}

		/// <summary>
		/// Returns the attribute text: file type, then ASCII or Binary
		/// </summary>
		private string GetAttr(int FileType, int AsciiFlag) {
			string[] types = { "BASIC Program", "BASIC Data", "Machine Language", "Text" };
			return types[FileType] + ((AsciiFlag == 0) ? ", Binary" : ", ASCII");
		}
		#endregion

		#region Object Members

		public override string ToString() {
			// The disk's ToString result is used as the format string, and "RS-DOS" fills its {0}
			// slot.
			return string.Format(this.disk.ToString(), "RS-DOS");
		}

		#endregion
	}
}
