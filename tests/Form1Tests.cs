using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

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
        /// Runs Action and closes every window it opens modally, as a user pressing OK would.
        /// </summary>
        internal static void CloseDialogs(Action Action)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    form.Close();
            };
            timer.Start();
            Action();
            timer.Stop();
        }

        [Fact]
        public void NewDiskShowsTheEmptyDiskAndOpenDiskOpensItAgain()
        {
            DiskViewer viewer = NewDisk("new.dsk");
            Assert.Equal("new.dsk", viewer.Text);
            Assert.Equal(0, viewer.listView1.Items.Count);
            Assert.Equal("158720 bytes free", viewer.toolStripStatusLabel3.Text);
            viewer.Close();

            main.OpenDisk(Path.Combine(dir, "new.dsk"));
            viewer = (DiskViewer)main.MdiChildren.Single();
            Assert.True(viewer.Disk.IsOS9);
            Assert.Equal("158720 bytes free", viewer.toolStripStatusLabel3.Text);
        }

        [Fact]
        public void AFileThatIsNoImageGetsAMessage()
        {
            string path = Path.Combine(dir, "notes.os9");
            File.WriteAllText(path, "no disk here");
            CloseDialogs(() => main.OpenDisk(path));
            Assert.Empty(main.MdiChildren);
            File.Delete(path);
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
        }
    }
}
