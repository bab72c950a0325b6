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
            os9.PutFile(cmds.LSN, NewEntry("INNER", false), Pattern(300));
            Assert.Equal(Pattern(300), os9.GetFile(os9.GetDirectory(cmds.LSN)["INNER"]));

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
    }
}
