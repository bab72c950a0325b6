/*
 * Drives the WinForms UI end to end. A shown Form1 creates a disk through the NewDisk dialog, the
 * test writes one file into the resulting DiskViewer, and then it calls a private menu handler by
 * reflection while a timer fills in and closes the dialog that handler opens. Each test then
 * checks both the disk contents through viewer.Disk and the text in the viewer's list, covering
 * OS-9 and RS-DOS file info, folder info, and saves from the text and hex file views. The temp
 * folder and the main form belong to each test instance and are released in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace EmuDisk.Tests
{
    public class ViewerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Created and shown for each test before any test runs; NewDisk takes the new viewer from
        /// this form's ActiveMdiChild after CreateDisk.
        /// </summary>
        private readonly Form1 main = new Form1();

        public ViewerTests()
        {
            System.IO.Directory.CreateDirectory(dir);
            main.Show();
        }

        public void Dispose()
        {
            main.Close();
            System.IO.Directory.Delete(dir, true);
        }

        /// <summary>
        /// OS9 sets the format radio button. The file is written with AttrByte 0x3f and a link
        /// count of 1, and Populate(0) followed by selecting item 0 gives the menu handlers a
        /// selected file to act on.
        /// </summary>
        private DiskViewer NewDisk(bool OS9, string Name, byte[] Data, int FileType)
        {
            NewDisk dialog = new NewDisk();
            dialog.txtFilename.Text = Path.Combine(dir, "disk.dsk");
            dialog.radOS_9.Checked = OS9;
            main.CreateDisk(dialog);
            DiskViewer viewer = (DiskViewer)main.ActiveMdiChild;

            DirectoryEntry de = new DirectoryEntry();
            de.Filename = Name;
            de.AttrByte = 0x3f;
            de.LinkCount = 1;
            de.FileType = FileType;
            viewer.Disk.PutFile(0, de, Data);
            viewer.Populate(0);
            viewer.listView1.Items[0].Selected = true;
            return viewer;
        }

        /// <summary>
        /// Runs the viewer's menu handler; User acts on the dialog of type T that it shows.
        /// </summary>
        private static void Choose<T>(DiskViewer Viewer, string Handler, Action<T> User) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                // Picks the first visible form of type T; until one appears, each tick returns
                // early and polling goes on every 50 ms.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                User(form);
            };
            // The timer starts before the handler runs. If the handler shows its dialog modally,
            // Invoke does not return until the dialog closes, so only this UI-thread timer,
            // ticking inside the dialog's message loop, can reach it.
            timer.Start();
            // The handler is private, so it is found by name with NonPublic | Instance and called
            // with the viewer as sender.
            typeof(DiskViewer).GetMethod(Handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Viewer, new object[] { Viewer, EventArgs.Empty });
        }

        private static void Press(Form Form, string Name)
        {
            ((Button)Form.Controls.Find(Name, true)[0]).PerformClick();
        }

        [Fact]
        public void OS9FileInfoChangesAttributesAndOwner()
        {
            DiskViewer viewer = NewDisk(true, "HELLO", new byte[10], 0);
            Choose<OS9FileInfoForm>(viewer, "fileinfoToolStripMenuItem_Click", f =>
            {
                ((NumericUpDown)f.Controls.Find("numOwner", true)[0]).Value = 9;
                // Cancel must discard the owner change, so the owner stays at its initial 0.
                Press(f, "cmdCancel");
            });
            Assert.Equal(0, viewer.Disk.GetDirectory(0)["HELLO"].Owner);

            Choose<OS9FileInfoForm>(viewer, "fileinfoToolStripMenuItem_Click", f =>
            {
                ((CheckBox)f.Controls.Find("chkBit0", true)[0]).Checked = false;
                ((NumericUpDown)f.Controls.Find("numOwner", true)[0]).Value = 7;
                Press(f, "cmdOK");
            });

            // The file was written with AttrByte 0x3f; clearing bit 0 must turn the attribute
            // column into this string.
            Assert.Equal("--EWRew-", viewer.listView1.Items[0].SubItems[2].Text);
            Assert.Equal(7, viewer.Disk.GetDirectory(0)["HELLO"].Owner);
        }

        [Fact]
        public void FolderInfoOnTheRootChangesTheRootsDescriptor()
        {
            DiskViewer viewer = NewDisk(true, "HELLO", new byte[10], 0);
            Choose<OS9FileInfoForm>(viewer, "treeDirinfoToolStripMenuItem_Click", f =>
            {
                ((NumericUpDown)f.Controls.Find("numOwner", true)[0]).Value = 3;
                Press(f, "cmdOK");
            });

            // The viewer's Disk is cast to OS9Format to reach the descriptor that
            // GetFileDescriptor(0) returns.
            OS9Format os9 = (OS9Format)viewer.Disk;
            Assert.True(os9.IsOS9);
            Assert.Equal(3, os9.GetFileDescriptor(0).Owner);
        }

        [Fact]
        public void RSDOSFileInfoChangesTheType()
        {
            DiskViewer viewer = NewDisk(false, "PROG.BIN", new byte[10], 0);
            Choose<RSDOSFileInfoForm>(viewer, "fileinfoToolStripMenuItem_Click", f =>
            {
                ((ComboBox)f.Controls.Find("cboType", true)[0]).SelectedIndex = 2;
                ((CheckBox)f.Controls.Find("chkASCII", true)[0]).Checked = true;
                Press(f, "cmdOK");
            });

            // Type index 2 with ASCII checked stores AsciiFlag 0xff and shows as "Machine
            // Language, ASCII".
            Assert.Equal(0xff, viewer.Disk.GetDirectory(0)["PROG.BIN"].AsciiFlag);
            Assert.Equal("Machine Language, ASCII", viewer.listView1.Items[0].SubItems[2].Text);
        }

        [Fact]
        public void FileViewSavesATextEdit()
        {
            DiskViewer viewer = NewDisk(false, "NOTES.TXT", Encoding.ASCII.GetBytes("LINE 1\r"), 3);
            Choose<FileViewer>(viewer, "fileViewToolStripMenuItem_Click", f =>
            {
                f.Controls.Find("txtData", true)[0].Text += "LINE 2";
                Press(f, "cmdSave");
            });

            Assert.Equal("LINE 1\rLINE 2", Encoding.ASCII.GetString(viewer.Disk.GetFile(viewer.Disk.GetDirectory(0)["NOTES.TXT"])));
            Assert.Equal("13", viewer.listView1.Items[0].SubItems[1].Text);
        }

        [Fact]
        public void FileHexViewSavesAnEdit()
        {
            DiskViewer viewer = NewDisk(true, "DATA", new byte[] { 0x10, 0x20, 0x30 }, 0);
            Choose<FileHexView>(viewer, "fileHexViewToolStripMenuItem_Click", f =>
            {
                // Typing '4' then '1' overwrites the first byte, 0x10, with 0x41, and the other
                // two bytes stay unchanged.
                HexTests.Press(f.Controls.OfType<HexBox>().Single(), '4', '1');
                Press(f, "cmdOK");
            });

            Assert.Equal(new byte[] { 0x41, 0x20, 0x30 }, viewer.Disk.GetFile(viewer.Disk.GetDirectory(0)["DATA"]));
        }
    }
}
