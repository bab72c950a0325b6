using System;
using System.Text;
using System.Windows.Forms;

namespace EmuDisk {
	// OS-9 Disk
	class OS9Format : IImageFormat {
		#region Private Properties
		private IDiskImage disk;

		// LSN0
		private int totalSectors;
		private int trackSize;
		private int bitmapBytes;
		private int sectorsPerCluster;
		private int rootDirLSN;
		private int owner;
		private int attr;
		private int diskID;
		private int diskFormat;
		private int sectors;
		private int reserved;
		private int bootstrapLSN;
		private int bootstrapSize;
		private byte[] createdDate = new byte[5];
		private string diskName;
		private int options;
		private int heads;
		private int tracks;
		private int sectorSize;
		private int defaultSectorAllocation;
		#endregion

		#region Constructors
		public OS9Format(IDiskImage Disk) {
			disk = Disk;
		}

		public OS9Format(IDiskImage Disk, int Heads, int Tracks, int Sectors, int SectorSize) {
			disk = Disk;
			heads = Heads;
			tracks = Tracks;
			sectors = Sectors;
			sectorSize = SectorSize;

			FormatDisk();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Defines the disk field (mainly for IImageFormat)
		/// </summary>
		public IDiskImage DiskImage {
			get { return disk; }
			set {
				disk = value;
				VerifyOS9Format();
			}
		}

		/// <summary>
		/// Determines whether this disk is an OS-9 format disk
		/// </summary>
		public bool IsOS9 {
			get { return VerifyOS9Format(); }
		}

		/// <summary>
		/// Determines whether this disk is RSDOS disk (2-side, 35-track)
		/// </summary>
		public bool IsRSDOS {
			get { return VerifyRSDOSFormat(); }
		}

		/// <summary>
		/// Returns the logical (formatted) heads of the disk
		/// </summary>
		public int LogicalHeads {
			get { return heads; }
		}

		/// <summary>
		/// Returns the logical (formatted) tracks of the disk
		/// </summary>
		public int LogicalTracks {
			get { return tracks; }
		}

		/// <summary>
		/// Returns the logical (formatted) sectors of the disk
		/// </summary>
		public int LogicalSectors {
			get { return sectors; }
		}

		/// <summary>
		/// Returns the logical (formatted) sector size of the disk
		/// </summary>
		public int LogicalSectorSize {
			get { return sectorSize; }
		}

		/// <summary>
		/// Returns the total space of the disk
		/// </summary>
		public int DiskSpace {
			get { return LogicalHeads * LogicalTracks * LogicalSectors * LogicalSectorSize; }
		}

		/// <summary>
		/// Returns the free space of the disk
		/// </summary>
		public int FreeSpace {
			get {
				byte[] map = GetBitmap();
				int free = 0;

				// Counts clear bits, which are free sectors, over totalSectors only. The padding
				// bits in the last byte are never counted.
				for (int i = 0; i < totalSectors; i++) {
					byte b = map[i / 8];
					b >>= (7 - (i % 8));

					// ~b & 1 is 1 when the shifted bit is clear. Example: map byte 0xF0 gives four
					// free sectors, for i%8 from 4 to 7.
					free += (~b & 1);
				}

				return free * sectorsPerCluster * LogicalSectorSize;
			}
		}

		/// <summary>
		/// Sets/gets the disk label
		/// </summary>
		public string DiskLabel {
			get { return diskName; }
			set {
				diskName = value;

				byte[] LSN0 = ReadLSN(0);
				// Bit 7 on the last character ends the name on disk. The label field is 32 bytes at
				// offset 31, so a longer label is cut to 32 characters.
				byte[] newLabel = diskName.ToTerminatedByteArray(32);

				Array.Copy(newLabel, 0, LSN0, 31, newLabel.Length);

				WriteLSN(0, LSN0);
			}
		}

		/// <summary>
		/// Gets and sets the default disk allocation size
		/// </summary>
		public int DefaultSectorAllocation {
			get { return defaultSectorAllocation; }
			set { defaultSectorAllocation = value; }
		}

		#endregion

		#region Public Virtual Methods
		/// <summary>
		/// Gets the directory at the specified LSN.
		/// </summary>
		/// <param name="LSN">LSN to parse, 0 uses the root directory</param>
		/// <returns>A filled directory object</returns>
		public Directory GetDirectory(int LSN) {
			// Use the root dir LSN if 0
			if (LSN == 0) LSN = rootDirLSN;

			Directory dir = new Directory();
			dir.LSN = LSN;
			FileDescriptor fd = this.GetFileDescriptor(LSN);

			// Set the directory entries
			dir.CreatedTime = fd.CreatedDate.ToDateTime3();
			dir.ModifiedTime = fd.ModifiedDate.ToDateTime5();
			dir.Attr = (byte) fd.ATTR;
			dir.Owner = fd.Owner;

			// Read all of the segments
			byte[] data = new byte[fd.Size].Initialize(0);
			int pointer = 0;

			foreach (FileSegment segment in fd.SegmentList) {
				// An LSN of 0 ends the segment list, because LSN 0 is always LSN0 and never holds
				// file data.
				if (segment.LSN == 0) break;
				// Get the file segment
				byte[] filedata = this.ReadLSNs(segment.LSN, segment.Sectors);
				
				// The last segment may cover more than fd.Size, so only the bytes up to Size are
				// copied.
				if ((pointer + filedata.Length) > fd.Size) {
					// Last file segment
					Array.Copy(filedata, 0, data, pointer, (fd.Size - pointer));
					break;
				}

				Array.Copy(filedata, 0, data, pointer, filedata.Length);
				pointer += filedata.Length;
			}

			// Build the directory
			for (int i = 0; i < data.Length; i += 32) {
				byte[] entry = new byte[29];
				Array.Copy(data, i, entry, 0, 29);

				// Is the entry used?
				if (entry[0] == 0) continue;

				// Create the new directory entry
				string name = GetString(entry);
				int entryLSN = (data[i + 29] << 16) + (data[i + 30] << 8) + data[i + 31];
				DirectoryEntry newEntry = new DirectoryEntry();
				FileDescriptor fdd = this.GetFileDescriptor(entryLSN);

				// Fill in the directory entry
				newEntry.LSN = entryLSN;
				newEntry.Filename = name;
				newEntry.Size = fdd.Size;
				// Bit 7 of the attribute byte marks a directory.
				newEntry.isDirectory = (fdd.ATTR & 0x80) > 0;
				newEntry.CreateDate = fdd.CreatedDate.ToDateTime3();
				newEntry.ModifiedDate = fdd.ModifiedDate.ToDateTime5();
				newEntry.LinkCount = fdd.LinkCount;
				newEntry.ATTR = this.GetAttr(fdd.ATTR);
				newEntry.AttrByte = (byte) fdd.ATTR;
				newEntry.Owner = fdd.Owner;

				// Failsafe
				if ((fdd.ATTR & 0x80) > 0) newEntry.isDirectory = true;

				// Add the entry to the directory
				dir.Add(newEntry);
			}

			return dir;
		}

		/// <summary>
		/// Creates a directory on the current disk
		/// </summary>
		/// <param name="LSN">Parent LSN</param>
		/// <param name="DirEntry">Directory Entry used</param>
		public void CreateDirectory(int LSN, DirectoryEntry DirEntry) {
			// A new directory starts with two records, ".." at offset 0 and "." at offset 32.
			// PutFile fills in their LSN bytes (29–31 and 61–63) once the descriptor is placed.
			byte[] data = new byte[64].Initialize(0);

			// Copy in the parent and current directories
			data.Replace(0, "..".ToTerminatedByteArray(29));
			data.Replace(32, ".".ToTerminatedByteArray(29));

			// Place the file descriptor
			PutFile(LSN, DirEntry, data);
		}

		/// <summary>
		/// Deletes a directory and it's contents
		/// </summary>
		/// <param name="LSN">Parent LSN</param>
		/// <param name="DirEntry">Directory Information</param>
		public void DeleteDirectory(int LSN, DirectoryEntry DirEntry) {
			Directory dir = this.GetDirectory(DirEntry.LSN);

			foreach (DirectoryEntry de in dir) {
				// ".." and "." are skipped, or the walk would climb to the parent or loop on
				// itself.
				if (de.isDirectory && de.Filename != ".." && de.Filename != ".") {
					this.DeleteDirectory(DirEntry.LSN, de);
				}

				if (!de.isDirectory) {
					this.DeleteFile(DirEntry.LSN, de);
				}
					
			}

			// The directory itself is removed only after its contents, because its entries are
			// read from its own data sectors.
			this.DeleteFile(LSN, DirEntry);
		}

		/// <summary>
		/// Rename a directory on the disk
		/// </summary>
		/// <param name="LSN">The LSN of the parent directory</param>
		/// <param name="DirEntry">The DirectoryEntry of the directory to modify</param>
		/// <param name="NewName">The new name for the directory</param>
		public void RenameDirectory(int LSN, DirectoryEntry DirEntry, string NewName) {
			FileDescriptor parentFD = this.GetFileDescriptor(LSN);
			byte[] parentData = new byte[parentFD.Size];
			int pointer = 0;

			// Get the parent file data
			foreach (FileSegment segment in parentFD.SegmentList) {
				// Break if the segment is invalid
				if (segment.LSN == 0) break;

				// Read the segment
				byte[] data = ReadLSNs(segment.LSN, segment.Sectors);

				if ((pointer + data.Length) > parentFD.Size) {
					// Last file segment
					parentData.Replace(pointer, data.Subset(0, (parentFD.Size - pointer)));
					break;
				}

				// Append the data segment to the output array
				parentData.Replace(pointer, data);
				pointer += data.Length;
			}

			// Search for the directory entry
			for (int i = 0; i < parentData.Length; i += 32) {
				// Skip record if it's blank
				if (parentData[i] == 0) continue;

				// Get the entry name
				byte[] entry = new byte[29];
				entry.Replace(0, parentData.Subset(i, 29));

				string name = GetString(entry);

				// Check for match
				// An empty name would free the record, so the entry keeps its old one.
				if (name == DirEntry.Filename && NewName.Length > 0) {
					// Perform the rename over the whole zero-padded record name. Bit 7 on the last
					// character ends the name, and names over 29 characters are cut to 29.
					parentData.Replace(i, NewName.ToTerminatedByteArray(29));

					break;
				}
			}

			// Write the data back to the disk
			pointer = 0;

			foreach (FileSegment segment in parentFD.SegmentList) {
				if (segment.LSN == 0) break;

				byte[] c = ReadLSNs(segment.LSN, segment.Sectors);

				// Only the bytes up to Size are overwritten. The rest of the last sector keeps
				// what the disk already held.
				if ((pointer + c.Length) > parentFD.Size)
					c.Replace(0, parentData.Subset(pointer, (parentFD.Size - pointer)));
				else
					c.Replace(0, parentData.Subset(pointer, c.Length));

				WriteLSNs(segment.LSN, c);

				pointer += c.Length;
			}
		}

		/// <summary>
		/// Gets the file as a raw byte array
		/// </summary>
		/// <param name="File">File Information (size, sectors, etc) for file</param>
		/// <returns>Byte Array of file data</returns>
		public byte[] GetFile(DirectoryEntry File) {
			// Read all of the segments
			byte[] data = new byte[File.Size].Initialize(0);
			FileDescriptor fd = this.GetFileDescriptor(File.LSN);
			int pointer = 0;

			foreach (FileSegment segment in fd.SegmentList) {
				if (segment.LSN == 0) break;
				// Get the file segment
				byte[] filedata = this.ReadLSNs(segment.LSN, segment.Sectors);

				if ((pointer + filedata.Length) > fd.Size) {
					// Last file segment
					data.Replace(pointer, filedata.Subset(0, (fd.Size - pointer)));
					break;
				}

				data.Replace(pointer, filedata);
				pointer += filedata.Length;
			}

			return data;
		}

		/// <summary>
		/// Places the file on the disk
		/// </summary>
		/// <param name="LSN">Parent Directory LSN (0 for root, or unknown)</param>
		/// <param name="File">Directory Entry</param>
		/// <param name="FileData">File Data</param>
		public void PutFile(int LSN, DirectoryEntry File, byte[] FileData) {
			// Set to root dir if unknown
			if (LSN == 0) LSN = rootDirLSN;

			byte[] map = GetBitmap();
			FileDescriptor fd = new FileDescriptor();

			// Bit 7 of the attribute byte must follow isDirectory, because GetDirectory reads it
			// to tell folders from files.
			if (File.isDirectory)
				File.AttrByte |= 0x80;
			else
				File.AttrByte &= 0x7F;

			// Fill in the file descriptor
			fd.ATTR = File.AttrByte;
			// Creation dates store only year, month and day, the year as years since 1900.
			// Modified dates add hour and minute.
			fd.CreatedDate[0] = (byte) (File.CreateDate.Year - 1900);
			fd.CreatedDate[1] = (byte) File.CreateDate.Month;
			fd.CreatedDate[2] = (byte) File.CreateDate.Day;
			fd.ModifiedDate[0] = (byte) (File.ModifiedDate.Year - 1900);
			fd.ModifiedDate[1] = (byte) File.ModifiedDate.Month;
			fd.ModifiedDate[2] = (byte) File.ModifiedDate.Day;
			fd.ModifiedDate[3] = (byte) File.ModifiedDate.Hour;
			fd.ModifiedDate[4] = (byte) File.ModifiedDate.Minute;
			fd.Owner = File.Owner;
			fd.Size = FileData.Length;
			fd.LinkCount = File.LinkCount;

			// Compute the total LSN count
			int totalLSN = (FileData.Length + (this.LogicalSectorSize - 1)) / LogicalSectorSize;

			// Directories get at least the default allocation
			if (File.isDirectory && totalLSN < defaultSectorAllocation) totalLSN = defaultSectorAllocation;

			// Add LSN for file descriptor
			int remainingLSN = totalLSN + 1;

			// Write the file descriptor LSN and LSNs
			int FileDescriptorLSN = 0;

			// Tries the largest contiguous run first, then smaller ones, filling free segment
			// records in order. A fragmented file can use several segments.
			while (remainingLSN > 0) {
				int count = remainingLSN;

				for (; count > 0; count--) {
					// When LSN reaches 0, we're done
					if (remainingLSN == 0) break;

					// Try to find space
					int lsn = this.FindAllocation(ref map, count);

					// Failed to find space, try again with lower count
					if (lsn == 0) continue;

					// The run is marked in use, so the next search finds other sectors
					for (int i = 0; i < count; i++) AllocateLSN(ref map, lsn + i);

					// Get the next free FileSegment from the file descriptor (should always be at least 1)
					foreach (FileSegment seg in fd.SegmentList) {
						// Check for free segment record
						if (seg.Sectors == 0) {
							// Bookmark LSN
							seg.LSN = lsn;
							seg.Sectors = count;
							remainingLSN -= count;
							break;
						}
					}

					// If no file segment remains, break out
					if (lsn != 0) break;
				}

				// No free space was found at all
				if (count == 0) break;
			}

			// If file descriptor segment is empty, whole allocation failed due to disk space
			if (remainingLSN > 0) throw new NotEnoughSpaceException();

			// Allocate the LSN for the file descriptor
			FileSegment fdseg = fd.SegmentList[0];
			// The descriptor takes the first allocated sector. That segment then starts one LSN
			// later and holds one sector fewer.
			FileDescriptorLSN = fdseg.LSN++;
			fd.SegmentList[0].Sectors--;

			// Fill in the LSN reference in the directory (as needed)
			if (File.isDirectory) {
				// Fills the ".." LSN field of the new directory's first record with the parent's
				// LSN, and the "." field of the second with the new descriptor's LSN.
				FileData[29] = (byte) (LSN >> 16);
				FileData[30] = (byte) ((LSN >> 8) & 0xFF);
				FileData[31] = (byte) (LSN & 0xFF);
				FileData[61] = (byte) (FileDescriptorLSN >> 16);
				FileData[62] = (byte) ((FileDescriptorLSN >> 8) & 0xFF);
				FileData[63] = (byte) (FileDescriptorLSN & 0xFF);
			}

			// Start the file data by placing the LSN's
			byte[] data = new byte[(totalLSN + 1) * LogicalSectorSize];

			// Append the file descriptor
			data.Replace(0, fd.ToByteArray());

			// Append the data
			data.Replace(LogicalSectorSize, FileData);

			// Offset for start of the data
			int offset = 0;

			// Write the file descriptor
			WriteLSN(FileDescriptorLSN, data.Subset(0, LogicalSectorSize));

			// Data starts one sector in, which matches the segment that was shifted past the
			// descriptor.
			offset += LogicalSectorSize;

			// Write all of the LSN's to disk
			foreach (FileSegment seg in fd.SegmentList) {
				if (seg.Sectors == 0) break;

				WriteLSNs(seg.LSN, data.Subset(offset, (seg.Sectors * LogicalSectorSize)));
				offset += seg.Sectors * LogicalSectorSize;
			}

			// Get the parent dir file descriptor
			FileDescriptor pfd = this.GetFileDescriptor(LSN);

			// Compute total size in LSN of the data
			int totalSize = 0;

			foreach (FileSegment seg in pfd.SegmentList) {
				if (seg.Sectors == 0) break;

				totalSize += seg.Sectors;
			}

			// Read all of the segments
			data = new byte[totalSize * LogicalSectorSize];
			int ptr = 0;

			foreach (FileSegment segment in pfd.SegmentList) {
				if (segment.LSN == 0) break;

				// Get the file segment
				byte[] filedata = this.ReadLSNs(segment.LSN, segment.Sectors);

				// Only the bytes up to pfd.Size are copied, so the spare space past Size stays
				// zero and shows up as free records.
				if ((ptr + filedata.Length) > pfd.Size) {
					// Last file segment
					data.Replace(ptr, filedata.Subset(0, (pfd.Size - ptr)));
					break;
				}

				data.Replace(ptr, filedata);
				ptr += filedata.Length;
			}

			// Look for a free spot
			bool replaced = false;

			for (int i = 0; i < data.Length; i += 32) {
				// Form the entry again
				byte[] entry = new byte[29];
				entry.Replace(0, data.Subset(i, 29));

				// The first free record is reused. Size grows only when the record lies past the
				// current end.
				if (entry[0] == 0) {
					data.Replace(i, File.Filename.ToTerminatedByteArray(29));
					data[i + 29] = (byte) (FileDescriptorLSN >> 16);
					data[i + 30] = (byte) ((FileDescriptorLSN >> 8) & 0xFF);
					data[i + 31] = (byte) (FileDescriptorLSN & 0xFF);

					if (i > (pfd.Size - 1)) pfd.Size = i + 32;

					replaced = true;
					break;
				}
			}

			// Write a new LSN to the directory and file
			if (replaced == false) {
				// Allocate an empty block to store the file descriptor
				if (FreeSpace < (LogicalSectorSize * defaultSectorAllocation))
					throw new NotEnoughSpaceException();

				remainingLSN = 8;
				int allocated = 0;

				// The search ends when no free sector remains, and the file is then refused.
				while (remainingLSN > 0) {
					int count = remainingLSN;

					for (; count > 0; count--) {
						// When LSN reaches 0, we're done
						if (remainingLSN == 0) break;

						// Try to find space
						int lsn = this.FindAllocation(ref map, count);

						// Failed to find space, try again with lower count
						if (lsn == 0) continue;

						// The run is marked in use, so the next search finds other sectors
						for (int i = 0; i < count; i++) AllocateLSN(ref map, lsn + i);

						if (allocated == 0) allocated = lsn;

						// Get the next free FileSegment from the file descriptor (should always be at least 1)
						foreach (FileSegment seg in pfd.SegmentList) {
							// Check for free segment record
							if (seg.Sectors == 0) {
								// Bookmark LSN
								seg.LSN = lsn;
								seg.Sectors = count;
								remainingLSN -= count;
								break;
							}
						}

						// If no file segment remains, break out
						if (lsn != 0) break;
					}

					// No free space was found at all
					if (count == 0) break;
				}

				if (remainingLSN > 0) throw new NotEnoughSpaceException();

				// Append the new directory entry to the FileData
				byte[] nde = new byte[this.LogicalSectorSize];

				nde.Replace(0, File.Filename.ToTerminatedByteArray(29));
				nde[29] = (byte) (FileDescriptorLSN >> 16);
				nde[30] = (byte) ((FileDescriptorLSN >> 8) & 0xFF);
				nde[31] = (byte) (FileDescriptorLSN & 0xFF);

				// Update the FD
				pfd.Size += 32;

				// Set flag
				replaced = true;

				// Expand the data array if necessary
				int startOfFreeSpace = data.Length;

				// The array grows by the default allocation only once Size passes the buffer
				// length.
				if (data.Length < pfd.Size) data = data.Expand(this.LogicalSectorSize * defaultSectorAllocation);

				data.Replace(startOfFreeSpace, nde);
			}

			// Write all of the LSN's to disk
			ptr = 0;

			// Sectors are read back first, so only the range covered by data is replaced.
			foreach (FileSegment seg in pfd.SegmentList) {
				if (seg.LSN == 0) break;

				byte[] d = ReadLSNs(seg.LSN, seg.Sectors);
				d.Replace(0, data.Subset(ptr, d.Length));

				WriteLSNs(seg.LSN, d);
				ptr += d.Length;
			}

			// Write the parent directory file descriptor
			WriteLSN(LSN, pfd.ToByteArray());

			// Write the bitmap
			PutBitmap(map);
		}

		/// <summary>
		/// Deletes a file from the disk. NOT A SECURE DELETE! Just marks the deleted time and deallocates the used LSN's.
		/// </summary>
		/// <param name="LSN">Parent LSN</param>
		/// <param name="File">File to delete</param>
		public void DeleteFile(int LSN, DirectoryEntry File) {
			// Step 1: Remove the bitmap marks
			FileDescriptor fd = this.GetFileDescriptor(File.LSN);
			byte[] bitmap = GetBitmap();

			// Deallocate the file segments
			foreach (FileSegment seg in fd.SegmentList) {
				// Each sector of every segment is freed, up to the first record whose LSN is 0.
				if (seg.LSN == 0) break;

				// Dealloc each sector within each segment
				for (int i = 0; i < seg.Sectors; i++) {
					DeallocateLSN(ref bitmap, seg.LSN + i);
				}

				// Change the sectors to 0
				seg.Sectors = 0;
			}

			// Deallocate the LSN
			DeallocateLSN(ref bitmap, File.LSN);

			// Slightly more secure - overwrite attributes and size of the file descriptor
			PutBitmap(bitmap);
			// Size is set to 0 and the directory bit cleared, so the stale descriptor no longer
			// reads as a live folder.
			fd.Size = 0;
			fd.ATTR &= 0x7F;
			WriteLSN(File.LSN, fd.ToByteArray());

			// Step 2: Remove entries from the parent directory
			fd = this.GetFileDescriptor(LSN);
			byte[] dir = new byte[fd.Size];
			int pointer = 0;

			// Read all of the segments
			foreach (FileSegment segment in fd.SegmentList) {
				if (segment.LSN == 0) break;

				// Get the file segment
				byte[] filedata = this.ReadLSNs(segment.LSN, segment.Sectors);

				if ((pointer + filedata.Length) > fd.Size) {
					// Last file segment
					dir.Replace(pointer, filedata.Subset(0, fd.Size - pointer));
					break;
				}

				dir.Replace(pointer, filedata);
				pointer += filedata.Length;
			}

			// Build the directory
			for (int i = 0; i < dir.Length; i += 32) {
				byte[] entry = new byte[29];
				entry.Replace(0, dir.Subset(i, 29));

				// Is the entry used?
				if (entry[0] == 0) continue;

				// Check the name
				string name = GetString(entry);

				if (name == File.Filename) {
					// Clearing only the first name byte frees the record. The rest of the name and
					// its LSN stay on disk.
					dir[i] = 0;
					break;
				}
			}

			// Write the directory back to the disk
			pointer = 0;

			foreach (FileSegment segment in fd.SegmentList) {
				if (segment.LSN == 0) break;

				byte[] c = ReadLSNs(segment.LSN, segment.Sectors);

				if ((pointer + c.Length) > fd.Size)
					c.Replace(0, dir.Subset(pointer, (fd.Size - pointer)));
				else
					c.Replace(0, dir.Subset(pointer, c.Length));

				WriteLSNs(segment.LSN, c);

				pointer += c.Length;
			}
		}

		public void RenameFile(int LSN, DirectoryEntry File, string NewName) {
			FileDescriptor parentFD = this.GetFileDescriptor(LSN);
			byte[] parentData = new byte[parentFD.Size];
			int pointer = 0;

			// Get the parent file data
			foreach (FileSegment segment in parentFD.SegmentList) {
				// Break if the segment is invalid
				if (segment.LSN == 0) break;

				// Read the segment
				byte[] data = ReadLSNs(segment.LSN, segment.Sectors);

				if ((pointer + data.Length) > parentFD.Size) {
					// Last file segment
					parentData.Replace(pointer, data.Subset(0, (parentFD.Size - pointer)));
					break;
				}

				// Append the data segment to the output array
				parentData.Replace(pointer, data);
				pointer += data.Length;
			}

			// Search for the directory entry
			for (int i = 0; i < parentData.Length; i += 32) {
				// Skip record if it's blank
				if (parentData[i] == 0) continue;

				// Get the entry name
				byte[] entry = new byte[29];
				entry.Replace(0, parentData.Subset(i, 29));

				string name = GetString(entry);

				// Check for match
				// An empty name would free the record, so the entry keeps its old one.
				if (name == File.Filename && NewName.Length > 0) {
					// Perform the rename over the whole zero-padded record name. Names over 29
					// characters are cut to 29.
					parentData.Replace(i, NewName.ToTerminatedByteArray(29));

					break;
				}
			}

			// Write the data back to the disk
			pointer = 0;

			foreach (FileSegment segment in parentFD.SegmentList) {
				if (segment.LSN == 0) break;

				byte[] c = ReadLSNs(segment.LSN, segment.Sectors);

				if ((pointer + c.Length) > parentFD.Size)
					c.Replace(0, parentData.Subset(pointer, (parentFD.Size - pointer)));
				else
					c.Replace(0, parentData.Subset(pointer, c.Length));

				WriteLSNs(segment.LSN, c);

				pointer += c.Length;
			}
		}

		/// <summary>
		/// Sets the File Descriptor attributes
		/// </summary>
		/// <param name="LSN">Parent directory</param>
		/// <param name="File">Directory Entry</param>
		public void SetFileAttr(int LSN, DirectoryEntry File) {
			// Only the attributes, owner and dates are changed. Size and segments are written back
			// unchanged.
			FileDescriptor fd = new FileDescriptor(this.ReadLSN(File.LSN));

			fd.ATTR = File.AttrByte;
			fd.Owner = File.Owner;
			fd.CreatedDate = File.CreateDate.ToByteArray3();
			fd.ModifiedDate = File.ModifiedDate.ToByteArray5();

			this.WriteLSN(File.LSN, fd.ToByteArray());
		}



		/// <summary>
		/// Saves a file on the disk
		/// </summary>
		/// <param name="LSN">Parent LSN</param>
		/// <param name="File">Directory Entry</param>
		/// <param name="FileData">File Contents</param>
		public void SaveFile(int LSN, DirectoryEntry File, byte[] FileData) {
			// Saving replaces the file: the old allocation is freed before the new data is placed.
			// If PutFile fails, the old file is already gone.
			DeleteFile(LSN, File);
			PutFile(LSN, File, FileData);
		}

		/// <summary>
		/// Formats a disk using the defined IDiskImage
		/// </summary>
		public void FormatDisk() {
			// The blank disk is filled with 0xE5, then LSN0, the bitmap and the root directory are
			// written over it.
			byte writeByte = 0xE5;
			byte[] format = new byte[LogicalHeads * LogicalTracks * LogicalSectors * LogicalSectorSize].Initialize(writeByte);
			if (disk is FloppyImage) {
				format = new byte[this.LogicalSectors * LogicalSectorSize].Initialize(writeByte);

				for (int t = 0; t < LogicalTracks; t++) {
					for (int h = 0; h < LogicalHeads; h++) {
						((FloppyImage) disk).WriteTrack(h, t, format);
					}
				}
			}
			else
				this.WriteLSNs(0, format);

			// Create the LSN0 map
			byte[] LSN0 = new byte[LogicalSectorSize].Initialize(0);

			// Geometry fields are worked out after the blank fill, from the heads, tracks and
			// sectors given.
			totalSectors = (LogicalHeads * LogicalTracks * LogicalSectors);
			trackSize = LogicalSectors;
			// Rounds up to whole bytes. Example: 630 sectors need 79 bytes.
			bitmapBytes = (totalSectors / 8) + ((totalSectors % 8 > 0) ? 1 : 0);
			sectorsPerCluster = 1;
			owner = 0;
			attr = 0xFF;
			Random r = new Random(DateTime.Now.Second);
			diskID = r.Next(0xFFFF);
			// Gives 2 for one head and 3 for two heads, so bit 0 marks double-sided, matching
			// VerifyOS9Format.
			diskFormat = (2 + LogicalHeads - 1);
			reserved = 0;
			bootstrapLSN = 0;
			bootstrapSize = 0;

			DateTime now = DateTime.Now;
			createdDate[0] = (byte) (now.Year - 1900);
			createdDate[1] = (byte) now.Month;
			createdDate[2] = (byte) now.Day;
			createdDate[3] = (byte) now.Hour;
			createdDate[4] = (byte) now.Minute;

			byte[] t0diskName = new byte[32].Initialize(0);
			// Bit 7 set on the first byte makes an empty label.
			t0diskName[0] = 0x80;
			diskName = "";
			options = 0;
			// The sector size is taken from the image here, after the blank-fill buffers above
			// were already sized with it.
			sectorSize = this.disk.PhysicalSectorSize;
			defaultSectorAllocation = 0x08;

			// The root descriptor follows LSN0 and the bitmap sectors. Example: 79 bitmap bytes
			// give root LSN 2.
			rootDirLSN = (1 + (bitmapBytes / LogicalSectorSize) + ((bitmapBytes % LogicalSectorSize) > 0 ? 1 : 0));

			LSN0[0] = (byte) (totalSectors >> 16);
			LSN0[1] = (byte) ((totalSectors >> 8) & 0xFF);
			LSN0[2] = (byte) (totalSectors & 0xFF);
			LSN0[3] = (byte) trackSize;
			LSN0[4] = (byte) (bitmapBytes >> 8);
			LSN0[5] = (byte) (bitmapBytes & 0xFF);
			LSN0[6] = (byte) (sectorsPerCluster >> 8);
			LSN0[7] = (byte) (sectorsPerCluster & 0xFF);
			LSN0[8] = (byte) (rootDirLSN >> 16);
			LSN0[9] = (byte) ((rootDirLSN >> 8) & 0xFF);
			LSN0[10] = (byte) (rootDirLSN & 0xFF);
			LSN0[11] = (byte) (owner >> 8);
			LSN0[12] = (byte) (owner & 0xFF);
			LSN0[13] = (byte) attr;
			LSN0[14] = (byte) (diskID >> 8);
			LSN0[15] = (byte) (diskID & 0xFF);
			LSN0[16] = (byte) diskFormat;
			LSN0[17] = (byte) (LogicalSectors >> 8);
			LSN0[18] = (byte) (LogicalSectors & 0xFF);

			LSN0.Replace(26, createdDate);
			LSN0.Replace(31, t0diskName);
			LSN0[63] = 0x01; // 1 Cluster size
			LSN0[64] = 0x01; // 1 Root directory cluster
			LSN0[66] = 32; // Directory
			LSN0[67] = 1; // File
			LSN0[68] = (byte) (LogicalTracks >> 8); // M$ Track0 Cnt
			LSN0[69] = (byte) (LogicalTracks & 0xFF); // M$ Track0 Cnt
			LSN0[70] = (byte) LogicalHeads; // M$ Track0 Cnt LO
			LSN0[72] = (byte) (LogicalSectors >> 8);
			LSN0[73] = (byte) (LogicalSectors & 0xFF); // Ntv Trk 0 Cnt
			LSN0[74] = (byte) (LogicalSectors >> 8);
			LSN0[75] = (byte) (LogicalSectors & 0xFF); // Ntv Trk 0 Cnt LO
			LSN0[76] = (byte) this.disk.Interleave; // Interleave Factor (WD$)
			LSN0[77] = (byte) this.defaultSectorAllocation; // Allocation Bits (WD$)

			this.WriteLSN(0, LSN0);

			// Format the bitmap
			int BitmapLSNNeeded = (((LogicalHeads * LogicalTracks * LogicalSectors) / 8) + LogicalSectorSize - 1) / LogicalSectorSize;

			// LSN0, the bitmap and the default-size root allocation are marked in use.
			int LSNNeeded = (1 + BitmapLSNNeeded + this.defaultSectorAllocation);
			// The bitmap sectors are pre-filled with 0xFF, so bits past the real map read as
			// allocated.
			byte[] bitmap = new byte[BitmapLSNNeeded * LogicalSectorSize].Initialize(0xFF);
			this.WriteLSNs(1, bitmap);

			byte[] map = new byte[this.bitmapBytes];
			map.Replace(0, bitmap.Subset(0, this.bitmapBytes));

			// Deallocate the device space
			for (int i = 0; i < this.totalSectors; i++) DeallocateLSN(ref map, i);

			// Allocate the required LSN's
			for (int i = 0; i < LSNNeeded; i++) AllocateLSN(ref map, i);

			// Write back the bitmap
			PutBitmap(map);

			// Create the root descriptor
			FileDescriptor root = new FileDescriptor();
			// 0xBF sets every attribute bit except bit 6.
			root.ATTR = 0xBF;
			root.Owner = 0;
			root.ModifiedDate[0] = (byte) (now.Year - 1900);
			root.ModifiedDate[1] = (byte) now.Month;
			root.ModifiedDate[2] = (byte) now.Day;
			root.ModifiedDate[3] = (byte) now.Hour;
			root.ModifiedDate[4] = (byte) now.Minute;
			root.LinkCount = 2;
			root.Size = 64;
			root.CreatedDate[0] = (byte) (now.Year - 1900);
			root.CreatedDate[1] = (byte) now.Month;
			root.CreatedDate[2] = (byte) now.Day;
			FileSegment rootSeg = new FileSegment();
			// The root data starts right after its descriptor and uses the rest of the default
			// allocation. Example: 8 leaves 7 data sectors.
			rootSeg.LSN = rootDirLSN + 1;
			rootSeg.Sectors = this.defaultSectorAllocation - 1;
			root.SegmentList[0] = rootSeg;

			this.WriteLSN(rootDirLSN, root.ToByteArray());

			// Write the directory entry
			Directory rootDir = new Directory();
			DirectoryEntry rootParent = new DirectoryEntry();
			rootParent.Filename = "..";
			rootParent.LSN = rootDirLSN;
			rootDir.Add(rootParent);
			rootParent = new DirectoryEntry();
			rootParent.Filename = ".";
			rootParent.LSN = rootDirLSN;
			rootDir.Add(rootParent);

			byte[] rootData = new byte[this.LogicalSectorSize].Initialize(0);

			rootData.Replace(0, rootDir.ToByteArray());
			this.WriteLSN(rootDirLSN + 1, rootData);

			// Zero out the rest of the root dir
			byte[] buffer = new byte[6 * this.LogicalSectorSize].Initialize(0);
			this.WriteLSNs(rootDirLSN + 2, buffer);
		}

		/// <summary>
		/// Returns the FileDescriptor at the requested LSN
		/// </summary>
		/// <param name="LSN"></param>
		/// <returns></returns>
		public FileDescriptor GetFileDescriptor(int LSN) {
			// Use the default LSN if 0
			if (LSN == 0) LSN = rootDirLSN;

			FileDescriptor fd = new FileDescriptor(this.ReadLSN(LSN));
			CheckSegments(fd);
			return fd;
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Ensures the segments of a file descriptor lie on the disk and its size fits its allocation
		/// </summary>
		/// <param name="fd">File descriptor read from the disk</param>
		private void CheckSegments(FileDescriptor fd) {
			long allocated = 0;

			foreach (FileSegment seg in fd.SegmentList) {
				if (seg.LSN == 0) break;

				// Segments must start at LSN 0 or above and end within totalSectors. Long math
				// keeps large values from overflowing.
				if (seg.LSN < 0 || seg.Sectors < 0 || ((long) seg.LSN + seg.Sectors) > this.totalSectors)
					throw new System.IO.InvalidDataException("File segment lies outside the disk");

				allocated += seg.Sectors;
			}

			// The size may not pass the sectors the segments give, so readers never copy past what
			// they read.
			if (fd.Size < 0 || fd.Size > (allocated * LogicalSectorSize))
				throw new System.IO.InvalidDataException("File size exceeds its allocation");
		}

		/// <summary>
		/// Verifies the disk format using the LSN0 signature
		/// </summary>
		/// <returns>True if disk fit's the LSN0 signature</returns>
		private bool VerifyOS9Format() {
			byte[] LSN0 = ReadLSN(0);
			// LSN0 fields are big-endian: a 24-bit total sector count, then track size, a 16-bit
			// bitmap byte count, a 16-bit cluster size and a 24-bit root descriptor LSN.
			this.totalSectors = (LSN0[0] << 16) + (LSN0[1] << 8) + LSN0[2];
			this.trackSize = LSN0[3];
			this.bitmapBytes = (LSN0[4] << 8) + LSN0[5];
			this.sectorsPerCluster = (LSN0[6] << 8) + LSN0[7];
			this.rootDirLSN = (LSN0[8] << 16) + (LSN0[9] << 8) + LSN0[10];
			this.owner = (LSN0[11] << 8) + LSN0[12];
			this.attr = LSN0[13];
			this.diskID = (LSN0[14] << 8) + LSN0[15];
			this.diskFormat = LSN0[16];
			// Bit 0 of the format byte selects two heads; every other bit is ignored here.
			this.heads = ((diskFormat & 0x01) > 0 ? 2 : 1);
			this.sectors = (LSN0[17] << 8) + LSN0[18];
			this.reserved = (LSN0[19] << 8) + LSN0[20];
			this.bootstrapLSN = (LSN0[21] << 16) + (LSN0[22] << 8) + LSN0[23];
			this.bootstrapSize = (LSN0[24] << 8) + LSN0[25];

			int i = 0;
			for (; i < 5; i++) this.createdDate[i] = LSN0[26 + i];

			byte[] nameBytes = new byte[32];
			Array.Copy(LSN0, 31, nameBytes, 0, 32);
			this.diskName = GetString(nameBytes);

			this.options = LSN0[63];
			this.sectorSize = LSN0[104];

			// A stored sector size of 0 or 1 is read as 256 bytes, so LSN math never divides by
			// zero.
			if (this.LogicalSectorSize == 0 || this.LogicalSectorSize == 1) this.sectorSize = 256;

			// Default sector allocation
			defaultSectorAllocation = LSN0[77];
			if (defaultSectorAllocation == 0) defaultSectorAllocation = 0x08;

			// Check for disk size that is not defined (e.g. blank disk)
			if (totalSectors == 0 || this.LogicalSectors == 0) return false;

			// Compute the real disk size
			this.tracks = totalSectors / this.LogicalSectors / this.LogicalHeads;

			// First thing's first, verify the root directory position
			// It's assumed that everything before that is a bitmap or LSN0, of which there aren't any RBF structures
			int bitmapLSN = (this.bitmapBytes + (this.LogicalSectorSize - 1)) / this.LogicalSectorSize;

			// The root descriptor must sit after LSN0 and every bitmap sector. Example: 630 bitmap
			// bytes at 256 per sector take 3 sectors, so the root LSN must be at least 4.
			if ((1 + bitmapLSN) > rootDirLSN) return false;

			// Compare track size
			if (LogicalSectors != trackSize) return false;

			// Quick way to determine that on track0 will have zero sectors
			// When there is no disk format
			if (LogicalSectors == 0) return false;

			// Check for modulus
			if (totalSectors % this.LogicalSectors > 0) return false;

			// Get the bitmap
			byte[] map = GetBitmap();

			// Check the allocated sectors
			for (i = 0; i < bitmapLSN; i++) {
				// Determine the currect bit offset and mask
				byte offs = map[i / 8];
				// Bit 7 of each bitmap byte is the lowest LSN in that byte. LSN 10 is byte 1, mask
				// 0x20.
				byte mask = (byte) (1 << (7 - (i % 8)));

				// LSN0 and the bitmap sectors have to be marked in use, or the image is not taken
				// as OS-9.
				if ((offs & mask) == 0) return false;
			}

			// Verify the total size matches the algorithmic total
			if (totalSectors != (this.LogicalTracks * this.LogicalSectors * this.LogicalHeads)) return false;

			// Verify the disk format is correct
			if (this.LogicalHeads == 2 && disk.PhysicalHeads == 1) disk.PhysicalHeads = 2;

			// All of these tests pass, return true
			return true;
		}

		/// <summary>
		/// Verifies the disk format using RSDOS directory signatures
		/// </summary>
		/// <returns>True if disks sector has the correct byte points</returns>
		private bool VerifyRSDOSFormat() {
			// Sector 2 (LSN 11) of track 17 is the Allocation Table for RSDOS
			byte[] allocTable = this.disk.ReadSector(0, 17, 2);

			// Verify the directory pointed to in the AUT
			for (int i = 0; i < 68; i++) {
				// 0xFF marks a free granule in the table.
				if (allocTable[i] == 0xFF) continue;

				if (allocTable[i] > ((LogicalTracks * 2) - 2) && (allocTable[i] > 0x80 && ((allocTable[i] & 0xF) < 0 || (allocTable[i] & 0xF) > 9))) return false;
			}

			// Get the first 2 sectors of the directory
			byte[] dir = this.ReadSectors(0, 17, 3, 14);

			// Check the directory for sanity against RSDOS format
			for (int i = 0; i < dir.Length; i += 16) {
				// In directory records, 0xFF marks the end of the directory.
				if (dir[i] == 0xFF) break;
				// The file type must be 3 or less, and the ASCII flag must be 0 or 0xFF.
				if (dir[i + 11] > 3 || (dir[i + 12] != 0 && dir[i + 12] != 0xFF)) return false;
			}

			// Passed, assume it's RSDOS
			return true;
		}

		/// <summary>
		/// Read the sector at the logical sector
		/// </summary>
		/// <param name="LSN">Logical Section Number</param>
		/// <returns>A byte array of the contents</returns>
		private byte[] ReadLSN(int LSN) {
			// LSN 0 is always read from head 0, track 0, sector 1, whatever the geometry fields
			// hold, so LSN0 can be read before the geometry is known.
			if (LSN == 0) return this.disk.ReadSector(0, 0, 1);

			// Tracks hold every head's sectors in turn. With 18 sectors and 2 heads, LSN 40 maps
			// to track 1, head 0, sector 5.
			int track = LSN / (LogicalSectors * LogicalHeads);
			int head = (LSN / LogicalSectors) % LogicalHeads;
			int sect = (LSN % LogicalSectors) + 1;

			return this.disk.ReadSector(head, track, sect);
		}

		/// <summary>
		/// Reads a run of consecutive LSN's
		/// </summary>
		/// <param name="LSN">Starting LSN</param>
		/// <param name="Count">Number of LSN's to read</param>
		/// <returns>A byte array of the contents</returns>
		private byte[] ReadLSNs(int LSN, int Count) {
			byte[] data = new byte[Count * LogicalSectorSize];

			int j = 0;
			for (int i = 0; i < Count; i++) {
				Array.Copy(ReadLSN(LSN + i), 0, data, j, LogicalSectorSize);
				j += LogicalSectorSize;
				// Process some UI events
				System.Windows.Forms.Application.DoEvents();
			}

			return data;
		}

		/// <summary>
		/// Reads the sector contents from head, track, and sector information
		/// </summary>
		/// <param name="Head">Head to read</param>
		/// <param name="Track">Track to read</param>
		/// <param name="Sector">Starting sector to read</param>
		/// <param name="SectorCount">Total sectors to read</param>
		/// <returns>A byte array of the contents</returns>
		private byte[] ReadSectors(int Head, int Track, int Sector, int SectorCount) {
			byte[] data = new byte[SectorCount * LogicalSectorSize];

			for (int i = 0; i < SectorCount; i++) {
				data.Replace(i * LogicalSectorSize, disk.ReadSector(Head, Track, Sector));
				Sector++;
				// The run wraps from the last sector to the next head, then the next track, and
				// back to track 0 after the last track.
				if (Sector > this.LogicalSectors) {
					Sector = 1;
					Head++;

					if (Head > (this.LogicalHeads - 1)) {
						Head = 0;
						Track++;

						if (Track > (this.LogicalTracks - 1)) Track = 0;
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Writes the code to the logical device for a specified sector
		/// </summary>
		/// <param name="LSN">Logical Sector Number</param>
		/// <param name="SectorData">A byte array of contents</param>
		private void WriteLSN(int LSN, byte[] SectorData) {
			// LSN 0 is written to head 0, track 0, sector 1 here and then again by the general
			// mapping below, which gives the same place once the geometry is set.
			if (LSN == 0) this.disk.WriteSector(0, 0, 1, SectorData);

			int track = LSN / (LogicalSectors * LogicalHeads);
			int head = (LSN / LogicalSectors) % LogicalHeads;
			int sect = (LSN % LogicalSectors) + 1;

			// Short buffers are zero-padded to a full sector, because the image writes whole
			// sectors.
			if (SectorData.Length < LogicalSectorSize) {
				byte[] d = new byte[this.LogicalSectorSize].Initialize(0);

				d.Replace(0, SectorData);

				SectorData = d;
			}

			this.disk.WriteSector(head, track, sect, SectorData);
		}

		/// <summary>
		/// Writes the contents to multiple LSN's on the device
		/// </summary>
		/// <param name="LSN">Logical Starting Sector</param>
		/// <param name="SectorData">A byte array of contents.  The array is split based on logical sector formatting.</param>
		private void WriteLSNs(int LSN, byte[] SectorData) {
			int j = 0;
			// Whole sectors go first. A trailing partial sector is written to the next LSN and
			// padded by WriteLSN.
			for (int i = 0; i < (SectorData.Length / LogicalSectorSize); i++) {
				byte[] data = new byte[this.LogicalSectorSize];

				Array.Copy(SectorData, j, data, 0, LogicalSectorSize);
				WriteLSN(LSN++, data);
				j += data.Length;

				// Process some UI events
				System.Windows.Forms.Application.DoEvents();
			}

			// Write any remaining partial sector
			if ((SectorData.Length % LogicalSectorSize) > 0) {
				// Need an additional LSN
				byte[] data = new byte[(SectorData.Length % LogicalSectorSize)];

				Array.Copy(SectorData, j, data, 0, data.Length);
				WriteLSN(LSN, data);
			}
		}

		/// <summary>
		/// Gets the bitmap for the disk
		/// </summary>
		/// <returns>A byte array containing the disk bitmap</returns>
		private byte[] GetBitmap() {
			byte[] data = new byte[this.bitmapBytes].Initialize(0xFF);

			// Calculate how many LSNs are needed to store the bitmap, remainder is clear space
			int bitmapLSN = ((bitmapBytes / LogicalSectorSize) + ((bitmapBytes % LogicalSectorSize) > 0 ? 1 : 0));
			byte[] buffer = ReadLSNs(1, bitmapLSN);

			// Only bitmapBytes are kept. The padding in the last sector is dropped.
			Array.Copy(buffer, 0, data, 0, data.Length);

			return data;
		}

		/// <summary>
		/// Places the bitmap on the disk
		/// </summary>
		/// <param name="map">A byte array of the disk bitmap</param>
		private void PutBitmap(byte[] map) {
			// Ensure map size is a multiple of LogicalSectorSize
			if (map.Length % LogicalSectorSize > 0) {
				// Disk free space is 0xFF
				byte[] d = new byte[(map.Length / LogicalSectorSize + 1) * LogicalSectorSize].Initialize(0xFF);

				// Copy in the bitmap
				d.Replace(0, map);

				// Set the bitmap to the new expanded bitmap
				map = d;
			}

			WriteLSNs(1, map);
		}

		/// <summary>
		/// Allocates the specific LSN on the disk
		/// </summary>
		/// <param name="map">The bitmap byte array (ref updates automatically)</param>
		/// <param name="LSN">Logical Sector Number</param>
		private void AllocateLSN(ref byte[] map, int LSN) {
			// A set bit means the sector is in use. The bit order matches the MSB-first layout
			// above.
			byte mask = (byte) (1 << (7 - (LSN % 8)));

			map[LSN / 8] |= mask;
		}

		/// <summary>
		/// Deallocates the specific LSN on the disk
		/// </summary>
		/// <param name="map">The bitmap byte array (ref updates automatically)</param>
		/// <param name="LSN">Logical Sector Number</param>
		private void DeallocateLSN(ref byte[] map, int LSN) {
			byte mask = (byte) (1 << (7 - (LSN % 8)));

			map[LSN / 8] &= (byte) ~mask;
		}

		/// <summary>
		/// Attempts to find the proper allocation size for the requested LSN's
		/// </summary>
		/// <param name="map"></param>
		/// <param name="LSNCount"></param>
		/// <returns></returns>
		private int FindAllocation(ref byte[] map, int LSNCount) {
			// Finds the first run of LSNCount free sectors, searching from LSN 0. It returns 0
			// when no run exists. LSN 0 is always allocated, so 0 can never be a real result.
			for (int i = 0; i < this.totalSectors; i++) {
				byte mask = (byte) (1 << (7 - (i % 8)));
				int startLSN = i;
				// Start free LSN count at 1 since we are checking the bit at i
				int freeCount = 1;

				if ((map[i / 8] & mask) == 0) {
					// Found the first free sector, now search for others up to LSNCount
					for (int j = 1; j < LSNCount; j++) {
						// Check for out of bounds
						if ((i + j) > (this.totalSectors - 1)) {
							freeCount = 0;
							break;
						}

						mask = (byte) (1 << (7 - ((i + j) % 8)));
						if ((map[(i + j) / 8] & mask) == 0)
							freeCount++;
						else {
							freeCount = 0;
							break;
						}
					}

					// Only an exact, unbroken run counts. A gap sets freeCount to 0 and the scan
					// moves on to the next i.
					if (freeCount == LSNCount) {
						// Found a free LSN space
						return startLSN;
					}
				}
			}

			// Failed to find a free LSN space
			return 0;
		}

		/// <summary>
		/// Returns the string from certain RSDOS/OS9 strings, which is encoded in ASCII, with the end bit set
		/// </summary>
		/// <param name="Data">Data to convert</param>
		/// <returns>Converted string</returns>
		private string GetString(byte[] Data) {
			StringBuilder final = new StringBuilder();

			for (int i = 0; i < Data.Length; i++)
				if (Data[i] != 0) {
					// Names end at the byte with bit 7 set, or at a zero byte. Bit 7 is removed
					// from the last character. A byte of exactly 128 is kept as is and does not
					// end the name.
					if (Data[i] > 128) {
						final.Append((char) (Data[i] & 0x7F));
						break;
					} else
						final.Append((char) Data[i]);
				} else
					break;

			return final.ToString();
		}

		/// <summary>
		/// Returns attribute string of attribute byte
		/// </summary>
		/// <param name="Data"></param>
		/// <returns></returns>
		private string GetAttr(int Data) {
			// Bit 7 down to bit 0 map to D,S,E,W,R,e,w,r. Example: 0xBF gives "D-EWRewr".
			string attrmask = "DSEWRewr";
			string final = "";

			for (int i = 0; i < 8; i++) {
				byte mask = (byte) (1 << (7 - i));

				final += ((Data & mask) > 0 ? attrmask[i] : '-'); 
			}

			return final;
		}
		#endregion

		#region Object Members

		public override string ToString() {
			// The disk's ToString result is used as the format string, and "OS-9" fills its {0}
			// slot.
			return string.Format(this.disk.ToString(), "OS-9");
		}

		#endregion
	}
}
