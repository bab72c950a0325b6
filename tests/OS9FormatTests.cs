using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EmuDisk.Tests
{
    public class OS9FormatTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public OS9FormatTests()
        {
            System.IO.Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(dir, true);
        }

        private static byte[] Pattern(int Length)
        {
            return Enumerable.Range(0, Length).Select(i => (byte)(i * 7 + 3)).ToArray();
        }

        private static DirectoryEntry NewEntry(string Name, bool Folder)
        {
            DirectoryEntry de = new DirectoryEntry();
            de.Filename = Name;
            de.isDirectory = Folder;
            de.AttrByte = (byte)(Folder ? 0xbf : 0x3f);
            de.LinkCount = Folder ? 2 : 1;
            de.CreateDate = new DateTime(2026, 12, 13);
            de.ModifiedDate = new DateTime(2026, 12, 13, 17, 45, 0);
            return de;
        }

        [Theory]
        [InlineData("os9")]
        [InlineData("dsk")]
        public void FilesAndFoldersLiveOnTheImageAndSurviveReopening(string Extension)
        {
            string path = Path.Combine(dir, "disk." + Extension);
            IDiskImage image = Extension == "os9" ? (IDiskImage)new OS9Image(path, 1, 35, 18, 256) : new JVCImage(path, 1, 35, 18, 256);
            OS9Format os9 = new OS9Format(image, 1, 35, 18, 256);

            Assert.True(os9.IsOS9);
            // 630 sectors less LSN0, one bitmap sector and the root's 8.
            int empty = os9.FreeSpace;
            Assert.Equal((630 - 10) * 256, empty);

            byte[] data = Pattern(1000);
            os9.PutFile(0, NewEntry("HELLO", false), data);
            Assert.Equal(empty - 5 * 256, os9.FreeSpace);

            DirectoryEntry hello = os9.GetDirectory(0)["HELLO"];
            Assert.Equal(1000, hello.Size);
            Assert.Equal(new DateTime(2026, 12, 13), hello.CreateDate);
            Assert.Equal(new DateTime(2026, 12, 13, 17, 45, 0), hello.ModifiedDate);
            Assert.Equal(data, os9.GetFile(hello));

            os9.CreateDirectory(0, NewEntry("CMDS", true));
            DirectoryEntry cmds = os9.GetDirectory(0)["CMDS"];
            Assert.True(cmds.isDirectory);
            // ".." holds the parent's descriptor, "." the folder's own.
            Assert.Equal(new[] { os9.GetDirectory(0).LSN, cmds.LSN }, os9.GetDirectory(cmds.LSN).Cast<DirectoryEntry>().Take(2).Select(e => e.LSN));
            os9.PutFile(cmds.LSN, NewEntry("INNER", false), Pattern(300));
            Assert.Equal(Pattern(300), os9.GetFile(os9.GetDirectory(cmds.LSN)["INNER"]));

            // An empty name leaves an entry as it was; a long one is cut to 29 characters.
            os9.RenameFile(0, hello, "");
            os9.RenameDirectory(0, cmds, "");
            Assert.Equal(data, os9.GetFile(os9.GetDirectory(0)["HELLO"]));
            os9.RenameFile(0, hello, new string('F', 31));
            os9.RenameDirectory(0, cmds, new string('D', 31));
            hello = os9.GetDirectory(0)[new string('F', 29)];
            cmds = os9.GetDirectory(0)[new string('D', 29)];
            Assert.Equal(data, os9.GetFile(hello));
            Assert.NotNull(os9.GetDirectory(cmds.LSN)["INNER"]);

            os9.RenameFile(0, hello, "WORLD");
            os9.RenameDirectory(0, cmds, "BIN");
            DirectoryEntry world = os9.GetDirectory(0)["WORLD"];
            Assert.Null(os9.GetDirectory(0)["HELLO"]);
            Assert.NotNull(os9.GetDirectory(0)["BIN"]);

            world.AttrByte = 0x03;
            world.Owner = 5;
            os9.SetFileAttr(0, world);
            world = os9.GetDirectory(0)["WORLD"];
            Assert.Equal("------wr", world.ATTR);
            Assert.Equal(5, world.Owner);

            image.CloseDisk();
            IDiskImage reopened = Extension == "os9" ? (IDiskImage)new OS9Image(path) : new JVCImage(path);
            os9 = new OS9Format(reopened);
            Assert.True(os9.IsOS9);
            Assert.Equal(data, os9.GetFile(os9.GetDirectory(0)["WORLD"]));
            DirectoryEntry bin = os9.GetDirectory(0)["BIN"];
            Assert.NotNull(os9.GetDirectory(bin.LSN)["INNER"]);

            int before = os9.FreeSpace;
            os9.DeleteFile(0, os9.GetDirectory(0)["WORLD"]);
            Assert.Equal(before + 5 * 256, os9.FreeSpace);
            os9.DeleteDirectory(0, bin);
            Assert.Equal(new[] { "..", "." }, os9.GetDirectory(0).Cast<DirectoryEntry>().Select(e => e.Filename));
            Assert.Equal(empty, os9.FreeSpace);
            reopened.CloseDisk();
        }

        [Fact]
        public void AFragmentedFileAndAGrowingDirectoryKeepTheirOwnSectors()
        {
            OS9Format os9 = new OS9Format(new OS9Image(Path.Combine(dir, "full.os9"), 1, 35, 18, 256), 1, 35, 18, 256);

            // Three sectors are free at LSN 10 and two at the end: a descriptor and 1024 bytes take both.
            os9.PutFile(0, NewEntry("SMALL", false), Pattern(512));
            os9.PutFile(0, NewEntry("FILLER", false), Pattern(614 * 256));
            os9.DeleteFile(0, os9.GetDirectory(0)["SMALL"]);
            os9.PutFile(0, NewEntry("SPLIT", false), Pattern(1024));
            Assert.Equal(0, os9.FreeSpace);
            Assert.Equal(Pattern(1024), os9.GetFile(os9.GetDirectory(0)["SPLIT"]));

            // The root's 56 records are used and nine sectors are free: a file of two leaves too
            // few for the directory's next eight, so it is refused and the disk stays as it was.
            os9.DeleteFile(0, os9.GetDirectory(0)["FILLER"]);
            for (int i = 0; i < 52; i++)
                os9.PutFile(0, NewEntry("F" + i, false), new byte[1]);
            os9.PutFile(0, NewEntry("FILLER", false), Pattern(501 * 256));
            Assert.Throws<NotEnoughSpaceException>(() => os9.PutFile(0, NewEntry("LAST", false), new byte[1]));
            Assert.Equal(9 * 256, os9.FreeSpace);
            Assert.Equal(56, os9.GetDirectory(0).Count);

            // With room the directory grows, and later files keep off its new sectors.
            os9.DeleteFile(0, os9.GetDirectory(0)["FILLER"]);
            foreach (string name in new[] { "A", "B", "C" })
                os9.PutFile(0, NewEntry(name, false), Pattern(300));
            Directory root = os9.GetDirectory(0);
            Assert.Equal(58, root.Count);
            Assert.Equal(Pattern(300), os9.GetFile(root["C"]));
        }
    }
}
