/*
 * Runs the main MDI window, whose File menu either builds a new disk image from the NewDisk dialog
 * or opens an existing image file. Both paths follow the same steps: pick an IDiskImage class,
 * wrap it in a PartitionImage when it reports IsHD, pair it with an OS-9 or RS-DOS format object,
 * and pass that to ShowDisk, which opens a DiskViewer child window. OpenDisk closes the image
 * again when it cannot be read or no file system is recognised. InputBox is a standalone modal
 * text prompt that reads or changes none of the form's fields.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace EmuDisk
{
    /// <summary>
    /// The main window: an MDI container that creates and opens disk images and shows each one in
    /// a DiskViewer.
    /// </summary>
    class Form1 : Form
    {
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem newDiskToolStripMenuItem;
        private ToolStripMenuItem openDiskToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;

        /// <summary>
        /// The Windows Forms UI thread must run in a single-threaded apartment, which the common
        /// dialogs such as OpenFileDialog rely on.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks for one line of text; on OK, Value holds what was typed.
        /// </summary>
        public static DialogResult InputBox(string Title, string Prompt, int MaxLength, ref string Value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = Title;
            label.Text = Prompt;
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(9, 12);
            textBox.Text = Value;
            textBox.MaxLength = MaxLength;
            textBox.SetBounds(12, 32, 266, 20);
            buttonOk.Text = "OK";
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.SetBounds(122, 64, 75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(203, 64, 75, 23);

            form.ClientSize = new System.Drawing.Size(290, 98);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter presses OK and Escape presses Cancel, and each button's DialogResult becomes
            // the value ShowDialog returns.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            // ShowDialog blocks until one of the buttons closes the form. Value is written only on
            // OK, so on Cancel the caller's text is left as passed in.
            DialogResult result = form.ShowDialog();
            if (result == DialogResult.OK)
                Value = textBox.Text;
            form.Dispose();
            return result;
        }

        private void newDiskToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewDisk newDisk = new NewDisk();
            if (newDisk.ShowDialog(this) == DialogResult.OK)
                CreateDisk(newDisk);
        }

        private void openDiskToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog fDialog = new OpenFileDialog();
            fDialog.Filter = "CoCo Virtual Disk Files (*.dsk;*.dmk;*.os9;*.vdk;*.vhd)|*.dsk;*.dmk;*.os9;*.vdk;*.vhd";
            if (fDialog.ShowDialog(this) == DialogResult.OK)
                OpenDisk(fDialog.FileName);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Creates, formats and shows the image that a NewDisk dialog describes, reading its fields
        /// the way its Save button does.
        /// </summary>
        internal void CreateDisk(NewDisk Dialog)
        {
            // These are the defaults for the floppy path: one side and 18 sectors a track. Tracks
            // stays 0 if no track-count button is checked.
            int heads = 1;
            int tracks = 0;
            int sectors = 18;
            string filename = Dialog.txtFilename.Text;

            if (Dialog.radVHD.Checked)
            {
                // TryParse writes 0 into the variable when the text is not a whole number, so a
                // blank box yields 0 rather than the default set above.
                int.TryParse(Dialog.txtHeads.Text, out heads);
                int.TryParse(Dialog.txtTracks.Text, out tracks);
                int.TryParse(Dialog.txtSectors.Text, out sectors);
            }
            else
            {
                if (Dialog.chkDS.Checked) heads = 2;
                if (Dialog.rad35.Checked) tracks = 35;
                if (Dialog.rad40.Checked) tracks = 40;
                if (Dialog.rad80.Checked) tracks = 80;
            }

            IDiskImage image;
            // Every image is created with 256-byte sectors. The format buttons are tested in
            // order, and VHD is used when none of the others is checked.
            if (Dialog.radDMK.Checked)
                image = new DMKImage(filename, heads, tracks, sectors, 256);
            else if (Dialog.radJVC.Checked)
                image = new JVCImage(filename, heads, tracks, sectors, 256);
            else if (Dialog.radOS9.Checked)
                image = new OS9Image(filename, heads, tracks, sectors, 256);
            else if (Dialog.radVDK.Checked)
                image = new VDKImage(filename, heads, tracks, sectors, 256);
            else
                image = new VHDImage(filename, heads, tracks, sectors, 256);

            // Images that report IsHD are wrapped in a PartitionImage before any file system is
            // built on them.
            if (image.IsHD)
                image = new PartitionImage(image);

            // The radOS_9 button selects an OS-9 file system. Any other choice builds an RS-DOS
            // one with the same geometry.
            if (Dialog.radOS_9.Checked)
                ShowDisk(new OS9Format(image, heads, tracks, sectors, 256));
            else
                ShowDisk(new RSDOSFormat(image, heads, tracks, sectors, 256));
        }

        /// <summary>
        /// Opens an image file, picking the image class by extension and the file system by what
        /// the disk holds.
        /// </summary>
        internal void OpenDisk(string Filename)
        {
            IDiskImage image = null;
            IImageFormat format = null;

            try
            {
                // The extension is compared in lower case, so ".DMK" and ".dmk" open the same way.
                // A name with no extension yields an empty string and falls to the default case.
                switch (Path.GetExtension(Filename).ToLower())
                {
                    case ".dmk":
                        image = new DMKImage(Filename);
                        break;
                    case ".os9":
                        image = new OS9Image(Filename);
                        break;
                    case ".vdk":
                        image = new VDKImage(Filename);
                        break;
                    case ".vhd":
                        image = new VHDImage(Filename);
                        break;
                    default:
                        // A .dsk file is a DMK image when its header holds, else a JVC image.
                        try
                        {
                            image = new DMKImage(Filename);
                        }
                        catch (DiskImageFormatException)
                        {
                            image = new JVCImage(Filename);
                        }
                        break;
                }

                if (image.IsHD)
                    image = new PartitionImage(image);

                // An OS9Format is built first as a probe. It decides between OS-9 and RS-DOS, and
                // an RSDOSFormat is made only when it reports RS-DOS. If it reports neither,
                // format stays null.
                OS9Format os9 = new OS9Format(image);
                if (os9.IsOS9)
                    format = os9;
                else if (os9.IsRSDOS)
                    format = new RSDOSFormat(image);
            }
            catch (Exception)
            {
                // Any exception from the image constructors or the probe lands here. The image,
                // possibly already wrapped, is closed before the error is shown, and nothing is
                // displayed.
                if (image != null)
                    image.CloseDisk();
                MessageBox.Show(string.Format("{0} is not a valid disk image.", Filename), "Open Disk", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A readable image whose file system neither probe recognised is closed and not shown.
            if (format == null)
            {
                image.CloseDisk();
                MessageBox.Show(string.Format("{0} has an unknown disk format.", Filename), "Open Disk", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ShowDisk(format);
        }

        private void ShowDisk(IImageFormat Format)
        {
            // Each disk gets its own DiskViewer child inside this MDI window, titled with the
            // image's file name without its folder.
            DiskViewer viewer = new DiskViewer(Format);
            viewer.MdiParent = this;
            viewer.Text = Path.GetFileName(Format.DiskImage.Filename);
            viewer.Show();

            // The partitions of an RS-DOS hard disk image are listed under the root.
            if (!Format.IsOS9 && Format.DiskImage.IsPartitioned)
                viewer.PopulatePartitions();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(800, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newDiskToolStripMenuItem,
            this.openDiskToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // newDiskToolStripMenuItem
            // 
            this.newDiskToolStripMenuItem.Name = "newDiskToolStripMenuItem";
            this.newDiskToolStripMenuItem.Text = "&New Disk...";
            this.newDiskToolStripMenuItem.Click += new System.EventHandler(this.newDiskToolStripMenuItem_Click);
            // 
            // openDiskToolStripMenuItem
            // 
            this.openDiskToolStripMenuItem.Name = "openDiskToolStripMenuItem";
            this.openDiskToolStripMenuItem.Text = "&Open Disk...";
            this.openDiskToolStripMenuItem.Click += new System.EventHandler(this.openDiskToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.menuStrip1);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "CoCo Disk Manager";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
