/*
 * Exercises RSDOSFormat on a fresh single-sided JVCImage of 35 tracks, 18 sectors and 256-byte
 * sectors, kept in a temp folder that is made per test instance and deleted by Dispose. Each test
 * builds a disk, writes files with PutFile, and checks the free space, directory entries and file
 * bytes, using OS9Format to confirm the image still reads as RS-DOS. The tests also read and write
 * raw sectors beneath the format, both to plant a byte in the granule table and to show that a
 * failed write leaves every sector unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EmuDisk.Tests
{
    public class RSDOSFormatTests : IDisposable
    {
        /// <summary>
        /// Bytes per granule, 9 sectors of 256 bytes. The empty disk reports 68 granules free, and
        /// 68 * 2304 = 156672 is also its DiskSpace.
        /// </summary>
        private const int Granule = 2304;
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RSDOSFormatTests()
        {
            System.IO.Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(dir, true);
        }

        /// <summary>
        /// Byte i is (i * 7 + 3) cut to a byte, so the data is varied and not zero-filled, and a
        /// read of blank sectors fails the comparison.
        /// </summary>
        private static byte[] Pattern(int Length)
        {
            return Enumerable.Range(0, Length).Select(i => (byte)(i * 7 + 3)).ToArray();
        }

        private static DirectoryEntry Entry(string Name, int FileType, int AsciiFlag)
        {
            DirectoryEntry de = new DirectoryEntry();
            de.Filename = Name;
            de.FileType = FileType;
            de.AsciiFlag = AsciiFlag;
            return de;
        }

        private static byte[] AllSectors(IDiskImage Image)
        {
            // Reads all 630 sectors of side 0 in track-then-sector order, with i / 18 as the track
            // and i % 18 + 1 as the 1-based sector; for example, i = 19 is track 1, sector 2.
            return Enumerable.Range(0, 35 * 18).SelectMany(i => Image.ReadSector(0, i / 18, i % 18 + 1)).ToArray();
        }

        [Fact]
        public void FilesLiveOnTheImageAndSurviveReopening()
        {
            string path = Path.Combine(dir, "disk.dsk");
            JVCImage image = new JVCImage(path, 1, 35, 18, 256);
            RSDOSFormat rs = new RSDOSFormat(image, 1, 35, 18, 256);

            Assert.Equal(68 * Granule, rs.FreeSpace);
            Assert.Equal(156672, rs.DiskSpace);
            Assert.False(new OS9Format(image).IsOS9);
            Assert.True(new OS9Format(image).IsRSDOS);

            // prog is 6812 bytes, so it needs 3 granules, and text needs 1, which leaves 68 - 4 =
            // 64 free.
            byte[] prog = Pattern(3 * Granule - 100), text = Pattern(300);
            rs.PutFile(0, Entry("PROG.BAS", 0, 0), prog);
            // A host name is cut to 8.3.
            rs.PutFile(0, Entry("hello.text", 3, 0xFF), text);
            Assert.Equal(64 * Granule, rs.FreeSpace);
            Assert.True(new OS9Format(image).IsRSDOS);

            Directory d = rs.GetDirectory(0);
            // Entries come back in the order they were written, and the cut name keeps its lower
            // case.
            Assert.Equal(new[] { "PROG.BAS", "hello.tex" }, d.Cast<DirectoryEntry>().Select(e => e.Filename));
            DirectoryEntry p = d["PROG.BAS"], h = d["hello.tex"];
            // ATTR text comes from FileType and AsciiFlag: 0 and 0 give "BASIC Program, Binary",
            // while 3 and 0xFF give "Text, ASCII".
            Assert.Equal(new object[] { prog.Length, 0, 0, "BASIC Program, Binary" }, new object[] { p.Size, p.FileType, p.AsciiFlag, p.ATTR });
            Assert.Equal(new object[] { 300, 3, 0xFF, "Text, ASCII" }, new object[] { h.Size, h.FileType, h.AsciiFlag, h.ATTR });
            Assert.Equal(prog, rs.GetFile(p));
            Assert.Equal(text, rs.GetFile(h));

            // Saving replaces the file in its entry; a whole granule of data keeps its size.
            rs.SaveFile(0, h, Pattern(Granule));
            d = rs.GetDirectory(0);
            // A count of 2 shows the save reused the existing entry rather than adding one.
            Assert.Equal(2, d.Count);
            Assert.Equal(Granule, d["hello.tex"].Size);
            Assert.Equal(Pattern(Granule), rs.GetFile(d["hello.tex"]));

            rs.RenameFile(0, d["hello.tex"], "NEW.BAS");
            DirectoryEntry n = rs.GetDirectory(0)["NEW.BAS"];
            n.FileType = 0;
            n.AsciiFlag = 0;
            rs.SetFileAttr(0, n);
            rs.DeleteFile(0, rs.GetDirectory(0)["PROG.BAS"]);
            // The saved file still holds 1 granule, and deleting PROG.BAS frees its 3, so 64 + 3 =
            // 67.
            Assert.Equal(67 * Granule, rs.FreeSpace);

            image.CloseDisk();
            // The one-argument constructors get no geometry, yet the directory, free space and
            // data must match what was written before CloseDisk.
            JVCImage reopened = new JVCImage(path);
            rs = new RSDOSFormat(reopened);
            Assert.True(new OS9Format(reopened).IsRSDOS);
            Assert.Equal(67 * Granule, rs.FreeSpace);
            n = Assert.Single(rs.GetDirectory(0).Cast<DirectoryEntry>());
            Assert.Equal(new object[] { "NEW.BAS", Granule, "BASIC Program, Binary" }, new object[] { n.Filename, n.Size, n.ATTR });
            Assert.Equal(Pattern(Granule), rs.GetFile(n));
            reopened.CloseDisk();
        }

        [Fact]
        public void ALastGranuleWithNoSectorsUsedHoldsAnEmptyFile()
        {
            JVCImage image = new JVCImage(Path.Combine(dir, "empty.dsk"), 1, 35, 18, 256);
            RSDOSFormat rs = new RSDOSFormat(image, 1, 35, 18, 256);
            rs.PutFile(0, Entry("EMPTY.BAS", 0, 0), new byte[0]);
            // Disk BASIC leaves an empty file's granule as 0xC0: last granule, no sectors used.
            byte[] table = image.ReadSector(0, 17, 2);
            // Indexes the granule table from track 17, sector 2 by the entry's LSN and overwrites
            // that byte, then writes the sector back so GetDirectory and GetFile see the change.
            table[rs.GetDirectory(0)["EMPTY.BAS"].LSN] = 0xC0;
            image.WriteSector(0, 17, 2, table);

            DirectoryEntry de = rs.GetDirectory(0)["EMPTY.BAS"];
            Assert.Equal(0, de.Size);
            Assert.Empty(rs.GetFile(de));
            image.CloseDisk();
        }

        [Fact]
        public void AFileThatDoesNotFitLeavesTheDiskUnchangedAndReplacingUsesTheOldGranules()
        {
            JVCImage image = new JVCImage(Path.Combine(dir, "full.dsk"), 1, 35, 18, 256);
            RSDOSFormat rs = new RSDOSFormat(image, 1, 35, 18, 256);
            rs.PutFile(0, Entry("PROG.BIN", 2, 0), Pattern(3 * Granule));
            // Snapshot of every sector on side 0, compared again after the failed writes.
            byte[] before = AllSectors(image);

            // 65 granules are free; the replaced file adds its own 3.
            Assert.Throws<NotEnoughSpaceException>(() => rs.PutFile(0, Entry("BIG.BIN", 2, 0), Pattern(65 * Granule + 1)));
            // Replacing PROG.BIN may count its own 3 granules, 65 + 3 = 68, but 68 * 2304 + 1
            // bytes needs 69.
            Assert.Throws<NotEnoughSpaceException>(() => rs.PutFile(0, Entry("PROG.BIN", 2, 0), Pattern(68 * Granule + 1)));
            Assert.Equal(before, AllSectors(image));
            Assert.Equal(65 * Granule, rs.FreeSpace);

            // The whole disk: every granule, on both sides of the directory track.
            rs.PutFile(0, Entry("PROG.BIN", 2, 0), Pattern(68 * Granule));
            // Exactly 68 granules fit once the old 3 are reused, which leaves none free.
            Assert.Equal(0, rs.FreeSpace);
            DirectoryEntry de = Assert.Single(rs.GetDirectory(0).Cast<DirectoryEntry>());
            Assert.Equal(68 * Granule, de.Size);
            Assert.Equal(Pattern(68 * Granule), rs.GetFile(de));
            Assert.True(new OS9Format(image).IsRSDOS);
            image.CloseDisk();
        }
    }
}
