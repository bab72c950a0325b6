using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The forms share one message loop, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmuDisk.Tests
{
    public class Form1Tests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Form1 main = new Form1();

        public Form1Tests()
        {
            System.IO.Directory.CreateDirectory(dir);
            main.Show();
        }

        public void Dispose()
        {
            main.Close();
            System.IO.Directory.Delete(dir, true);
        }

        private DiskViewer NewDisk(string Name, bool OS9)
        {
            NewDisk dialog = new NewDisk();
            dialog.txtFilename.Text = Path.Combine(dir, Name);
            dialog.radJVC.Checked = true;
            dialog.radOS_9.Checked = OS9;
            dialog.rad35.Checked = true;
            main.CreateDisk(dialog);
            return (DiskViewer)main.ActiveMdiChild;
        }

        /// <summary>
        /// Runs Action, closes every window it opens modally, as a user pressing OK would, and
        /// counts them.
        /// </summary>
        private static int CloseDialogs(Action Action)
        {
            int closed = 0;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    form.Close();
                    closed++;
                }
            };
            timer.Start();
            Action();
            timer.Stop();
            return closed;
        }

        [Theory]
        [InlineData("DMK", ".dmk", true)]
        [InlineData("DMK", ".dsk", false)]
        [InlineData("JVC", ".dsk", true)]
        [InlineData("JVC", ".dsk", false)]
        [InlineData("OS9", ".os9", true)]
        [InlineData("VDK", ".vdk", true)]
        [InlineData("VDK", ".vdk", false)]
        [InlineData("VHD", ".vhd", true)]
        [InlineData("VHD", ".vhd", false)]
        public void EachImageTypeIsCreatedFormattedAndOpenedAgain(string Type, string Extension, bool OS9)
        {
            string path = Path.Combine(dir, "disk" + Extension);
            NewDisk dialog = new NewDisk();
            dialog.txtFilename.Text = path;
            ((RadioButton)dialog.GetType().GetField("rad" + Type).GetValue(dialog)).Checked = true;
            dialog.txtTracks.Text = "35";
            dialog.chkDS.Checked = OS9;
            dialog.radOS_9.Checked = OS9;
            main.CreateDisk(dialog);

            DiskViewer viewer = (DiskViewer)main.ActiveMdiChild;
            Assert.Equal("disk" + Extension, viewer.Text);
            Assert.Empty(viewer.listView1.Items);
            Assert.Equal(viewer.Disk.FreeSpace + " bytes free", viewer.toolStripStatusLabel3.Text);
            DirectoryEntry de = new DirectoryEntry();
            de.Filename = "FILE.BIN";
            viewer.Disk.PutFile(0, de, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            viewer.Close();

            main.OpenDisk(path);
            viewer = (DiskViewer)main.ActiveMdiChild;
            Assert.Equal(OS9, viewer.Disk.IsOS9);
            Assert.StartsWith("CoCo " + Type.Replace("OS9", "OS-9"), viewer.Disk.ToString());
            Assert.Equal(Enumerable.Range(0, 3000).Select(i => (byte)i), viewer.Disk.GetFile(viewer.Disk.GetDirectory(0)["FILE.BIN"]));
        }

        [Fact]
        public void PartitionsOfAnRSDOSHardDiskHoldTheirOwnFilesAfterReopening()
        {
            // Two heads of 30 sectors, just two partitions: each is still one head of 18 sectors.
            string path = Path.Combine(dir, "hd.vhd");
            NewDisk dialog = new NewDisk();
            dialog.txtFilename.Text = path;
            dialog.radVHD.Checked = true;
            dialog.txtHeads.Text = "2";
            dialog.txtTracks.Text = "21";
            dialog.txtSectors.Text = "30";
            main.CreateDisk(dialog);

            DiskViewer viewer = (DiskViewer)main.ActiveMdiChild;
            viewer.Disk.PutFile(1, new DirectoryEntry { Filename = "ONE.TXT" }, new byte[] { 1 });
            viewer.Disk.PutFile(2, new DirectoryEntry { Filename = "TWO.TXT" }, new byte[] { 2 });
            // Partition 1 starts with what reads as an OS-9 LSN0 of 2^23 sectors, past the file.
            byte[] lsn0 = new byte[256];
            lsn0[0] = 0x80;
            lsn0[18] = 1;
            ((PartitionImage)viewer.Disk.DiskImage).CurrentPartition = 1;
            viewer.Disk.DiskImage.WriteSector(0, 0, 1, lsn0);
            viewer.Close();

            Assert.Equal(0, CloseDialogs(() => main.OpenDisk(path)));
            viewer = (DiskViewer)main.ActiveMdiChild;
            TreeNode root = viewer.treeView1.Nodes[0];
            Assert.Equal(new[] { "Partition 0", "Partition 1" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            viewer.treeView1.SelectedNode = root.Nodes[0];
            Assert.Equal("ONE.TXT", viewer.listView1.Items.Cast<ListViewItem>().Single().Text);
            viewer.treeView1.SelectedNode = root.Nodes[1];
            Assert.Equal("TWO.TXT", viewer.listView1.Items.Cast<ListViewItem>().Single().Text);
            viewer.Close();
            Assert.Equal(2 * 21 * 30 * 256, new FileInfo(path).Length);
        }

        [Fact]
        public void AFileThatIsNoImageOrOfNoKnownFormatGetsAMessage()
        {
            string notes = Path.Combine(dir, "notes.os9");
            File.WriteAllText(notes, "no disk here");
            // A .dsk file too short for one track.
            string tooShort = Path.Combine(dir, "short.dsk");
            File.WriteAllBytes(tooShort, new byte[256]);
            // A JVC image of the right size whose sectors hold neither file system.
            string unknown = Path.Combine(dir, "blank.dsk");
            File.WriteAllBytes(unknown, Enumerable.Repeat((byte)0x55, 161280).ToArray());

            foreach (string file in new[] { notes, tooShort, unknown })
            {
                Assert.Equal(1, CloseDialogs(() => main.OpenDisk(file)));
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
            Assert.Empty(main.MdiChildren);
        }

        private static DirectoryEntry Entry(string Name, bool Folder, byte Attr)
        {
            return new DirectoryEntry { Filename = Name, isDirectory = Folder, AttrByte = Attr, Owner = 5, CreateDate = new DateTime(1999, 12, 31), ModifiedDate = new DateTime(2001, 2, 3, 4, 5, 0) };
        }

        private static void Drop(DiskViewer Viewer, string Handler, DataObjectEx Data)
        {
            typeof(DiskViewer).GetMethod(Handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Viewer, new object[] { Viewer, new DragEventArgs(Data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
        }

        /// <summary>
        /// The data of a drag of the folder at LSN, each item named by its path as the viewer's
        /// tree drag names it.
        /// </summary>
        private static DataObjectEx TreeDrag(DiskViewer From, int LSN, string Path)
        {
            ArrayList list = new ArrayList();
            object[] args = { LSN, Path, list };
            typeof(DiskViewer).GetMethod("ParseTree", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(From, args);
            return new DataObjectEx((DataObjectEx.SelectedItem[])list.ToArray(typeof(DataObjectEx.SelectedItem)));
        }

        [Fact]
        public void AFolderDraggedToAnotherViewerKeepsItsTree()
        {
            // CMDS holds the folder LIB and the files README and DATA.BIN.
            DiskViewer from = NewDisk("source.dsk", true);
            IImageFormat source = from.Disk;
            source.CreateDirectory(0, Entry("CMDS", true, 0xbf));
            int cmds = source.GetDirectory(0)["CMDS"].LSN;
            source.CreateDirectory(cmds, Entry("LIB", true, 0xbf));
            source.PutFile(cmds, Entry("README", false, 0x1b), new byte[] { 1, 2, 3 });
            source.PutFile(cmds, Entry("DATA.BIN", false, 0x03), new byte[600]);

            DataObjectEx data = TreeDrag(from, cmds, "CMDS");

            DiskViewer viewer = NewDisk("target.dsk", true);
            Drop(viewer, "treeView1_DragDrop", data);
            TreeNode node = viewer.treeView1.Nodes[0].Nodes.Cast<TreeNode>().Single();
            Assert.Equal(new[] { "CMDS", "LIB" }, new[] { node.Text, node.Nodes.Cast<TreeNode>().Single().Text });
            Directory copy = viewer.Disk.GetDirectory(int.Parse(node.Name));
            Assert.Equal(new[] { "..", ".", "LIB", "README", "DATA.BIN" }, copy.Cast<DirectoryEntry>().Select(e => e.Filename));
            DirectoryEntry readme = copy["README"];
            Assert.Equal(new object[] { "---WR-wr", 5, new DateTime(2001, 2, 3, 4, 5, 0) }, new object[] { readme.ATTR, readme.Owner, readme.ModifiedDate });
            Assert.Equal(new byte[] { 1, 2, 3 }, viewer.Disk.GetFile(readme));

            // RS-DOS has no folders: each one gets a message, the files go in under their own names.
            viewer = NewDisk("rsdos.dsk", false);
            Assert.Equal(2, CloseDialogs(() => Drop(viewer, "listView1_DragDrop", data)));
            Assert.Equal(new[] { "README", "DATA.BIN" }, viewer.listView1.Items.Cast<ListViewItem>().Select(i => i.Text));

            // A shell reads the item count, then each item's size and name; the files' contents follow in turn.
            BinaryReader shell = new BinaryReader((MemoryStream)data.GetData("FileGroupDescriptorW"));
            Assert.Equal(4, shell.ReadInt32());
            shell.BaseStream.Position = 4 + 2 * 592 + 68;
            Assert.Equal(3, shell.ReadInt32());
            Assert.Equal(@"CMDS\README", Encoding.Unicode.GetString(shell.ReadBytes(520)).TrimEnd('\0'));
            Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)data.GetData("FileContents")).ToArray());
        }

        [Fact]
        public void RSDOSFilesDraggedToAnotherViewersTreeKeepTheirType()
        {
            DiskViewer from = NewDisk("source.dsk", false);
            from.Disk.PutFile(0, new DirectoryEntry { Filename = "PROG.BIN", FileType = 2, AsciiFlag = 0xFF }, new byte[] { 1, 2 });
            DataObjectEx data = TreeDrag(from, 0, "source");

            DiskViewer viewer = NewDisk("target.dsk", false);
            Assert.Equal(1, CloseDialogs(() => Drop(viewer, "treeView1_DragDrop", data)));
            DirectoryEntry prog = viewer.Disk.GetDirectory(0)["PROG.BIN"];
            Assert.Equal(new[] { 2, 0xFF }, new[] { prog.FileType, prog.AsciiFlag });
        }
    }
}
