using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

        private DiskViewer NewDisk(string Name)
        {
            NewDisk dialog = new NewDisk();
            dialog.txtFilename.Text = Path.Combine(dir, Name);
            dialog.radJVC.Checked = true;
            dialog.radOS_9.Checked = true;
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

        [Fact]
        public void NewDiskShowsTheEmptyDiskAndOpenDiskOpensItAgain()
        {
            DiskViewer viewer = NewDisk("new.dsk");
            Assert.Equal("new.dsk", viewer.Text);
            Assert.Empty(viewer.listView1.Items);
            Assert.Equal("158720 bytes free", viewer.toolStripStatusLabel3.Text);
            viewer.Close();

            main.OpenDisk(Path.Combine(dir, "new.dsk"));
            viewer = (DiskViewer)main.MdiChildren.Single();
            Assert.True(viewer.Disk.IsOS9);
            Assert.Equal("158720 bytes free", viewer.toolStripStatusLabel3.Text);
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
        public void PartitionsOfAnRSDOSHardDiskHoldTheirOwnFiles()
        {
            NewDisk dialog = new NewDisk();
            dialog.txtFilename.Text = Path.Combine(dir, "hd.vhd");
            dialog.radVHD.Checked = true;
            dialog.txtTracks.Text = "80";
            main.CreateDisk(dialog);

            DiskViewer viewer = (DiskViewer)main.ActiveMdiChild;
            TreeNode root = viewer.treeView1.Nodes[0];
            Assert.Equal(new[] { "Partition 0", "Partition 1" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));

            viewer.Disk.PutFile(2, new DirectoryEntry { Filename = "HI.TXT" }, new byte[] { 1, 2, 3 });
            viewer.treeView1.SelectedNode = root.Nodes[1];
            Assert.Equal("HI.TXT", viewer.listView1.Items.Cast<ListViewItem>().Single().Text);
            viewer.treeView1.SelectedNode = root.Nodes[0];
            Assert.Empty(viewer.listView1.Items);
        }

        [Fact]
        public void AFileThatIsNoImageOrOfNoKnownFormatGetsAMessage()
        {
            string notes = Path.Combine(dir, "notes.os9");
            File.WriteAllText(notes, "no disk here");
            Assert.Equal(1, CloseDialogs(() => main.OpenDisk(notes)));

            // A JVC image of the right size whose sectors hold neither file system.
            string unknown = Path.Combine(dir, "blank.dsk");
            File.WriteAllBytes(unknown, Enumerable.Repeat((byte)0x55, 161280).ToArray());
            Assert.Equal(1, CloseDialogs(() => main.OpenDisk(unknown)));
            Assert.Empty(main.MdiChildren);
            File.Open(unknown, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void FilesDroppedFromAnotherViewerLandOnTheImage()
        {
            DiskViewer viewer = NewDisk("target.dsk");
            DataObjectEx.SelectedItem[] items = new DataObjectEx.SelectedItem[2];
            for (int i = 0; i < 2; i++)
            {
                items[i].FileName = "FILE" + i;
                items[i].FileData = Enumerable.Repeat((byte)(i + 1), 300 * (i + 1)).ToArray();
                items[i].FileSize = items[i].FileData.Length;
                items[i].WriteTime = items[i].CreateTime = DateTime.Now;
                items[i].Attr = 0x3f;
            }
            DataObjectEx data = new DataObjectEx(items);

            typeof(DiskViewer).GetMethod("listView1_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(viewer, new object[] { viewer.listView1, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });

            Assert.Equal(new[] { "FILE0", "FILE1" }, viewer.listView1.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(items[1].FileData, viewer.Disk.GetFile(viewer.Disk.GetDirectory(0)["FILE1"]));
            Assert.Equal(4 + 2 * 592, ((MemoryStream)data.GetData("FileGroupDescriptorW")).Length);
            // A shell drop target asks for each file's contents in turn.
            Assert.Equal(items[0].FileData, ((MemoryStream)data.GetData("FileContents")).ToArray());
            Assert.Equal(items[1].FileData, ((MemoryStream)data.GetData("FileContents")).ToArray());
        }
    }
}
