/*
 * Runs a dialog that collects the settings for a new virtual disk image: a file path, an image
 * type, and either a track count with single or double sides or typed heads, tracks and sectors
 * for VHD, plus a format choice. Each change to a size input calls UpdateDiskSize, which
 * recomputes the byte count shown in lblDiskSize. Save sets DialogResult to OK only when the
 * path's folder exists, the size is above zero and fits in an int, and the extension matches the
 * type or the user accepts a mismatch. Cancel closes through cmdCancel's Cancel result, and the
 * choice controls are public fields that can be read after the dialog closes.
 */
using System;
using System.Windows.Forms;

namespace EmuDisk
{
    public class NewDisk : Form
    {
        private Button cmdSaveAs;
        private GroupBox groupBox1;
        /// <summary>
        /// Holds the track and double-sided choices used by every type except VHD.
        /// </summary>
        private GroupBox grpDSK;
        private Button cmdSave;
        private Button cmdCancel;
        public RadioButton radDMK;
        public RadioButton radJVC;
        public RadioButton radOS9;
        public RadioButton radVDK;
        public TextBox txtFilename;
        public RadioButton radVHD;
        public RadioButton rad35;
        public RadioButton rad40;
        public RadioButton rad80;
        public CheckBox chkDS;
        GroupBox groupBox3;
        /// <summary>
        /// Sits at the same location and size as grpDSK, and only one of the two is visible at a
        /// time; it starts hidden and the image type handlers swap them.
        /// </summary>
        GroupBox grpHD;
        public TextBox txtHeads;
        public TextBox txtTracks;
        public TextBox txtSectors;
        Label label2;
        Label label1;
        Label label3;
        SaveFileDialog saveFileDialog1;
        public RadioButton radRSDOS;
        public RadioButton radOS_9;
        /// <summary>
        /// Its text is rewritten by UpdateDiskSize on load and after each size-related change.
        /// </summary>
        private Label lblDiskSize;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The defaults are JVC, 35 tracks, single sided and RSDOS, with the VHD fields preset to 1
        /// head, 40 tracks and 18 sectors; these are set before the CheckedChanged handlers are
        /// attached, so they raise no handler calls here.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtFilename = new System.Windows.Forms.TextBox();
            this.cmdSaveAs = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radVHD = new System.Windows.Forms.RadioButton();
            this.radVDK = new System.Windows.Forms.RadioButton();
            this.radOS9 = new System.Windows.Forms.RadioButton();
            this.radJVC = new System.Windows.Forms.RadioButton();
            this.radDMK = new System.Windows.Forms.RadioButton();
            this.grpDSK = new System.Windows.Forms.GroupBox();
            this.chkDS = new System.Windows.Forms.CheckBox();
            this.rad80 = new System.Windows.Forms.RadioButton();
            this.rad40 = new System.Windows.Forms.RadioButton();
            this.rad35 = new System.Windows.Forms.RadioButton();
            this.cmdSave = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radOS_9 = new System.Windows.Forms.RadioButton();
            this.radRSDOS = new System.Windows.Forms.RadioButton();
            this.grpHD = new System.Windows.Forms.GroupBox();
            this.txtSectors = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtHeads = new System.Windows.Forms.TextBox();
            this.txtTracks = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.lblDiskSize = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.grpDSK.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.grpHD.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtFilename
            // 
            this.txtFilename.Location = new System.Drawing.Point(13, 13);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.Size = new System.Drawing.Size(193, 20);
            this.txtFilename.TabIndex = 0;
            // 
            // cmdSaveAs
            // 
            this.cmdSaveAs.Location = new System.Drawing.Point(212, 10);
            this.cmdSaveAs.Name = "cmdSaveAs";
            this.cmdSaveAs.Size = new System.Drawing.Size(46, 23);
            this.cmdSaveAs.TabIndex = 1;
            this.cmdSaveAs.Text = "...";
            this.cmdSaveAs.UseVisualStyleBackColor = true;
            this.cmdSaveAs.Click += new System.EventHandler(this.cmdSaveAs_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radVHD);
            this.groupBox1.Controls.Add(this.radVDK);
            this.groupBox1.Controls.Add(this.radOS9);
            this.groupBox1.Controls.Add(this.radJVC);
            this.groupBox1.Controls.Add(this.radDMK);
            this.groupBox1.Location = new System.Drawing.Point(16, 47);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(85, 138);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Image Type";
            // 
            // radVHD
            // 
            this.radVHD.AutoSize = true;
            this.radVHD.Location = new System.Drawing.Point(14, 113);
            this.radVHD.Name = "radVHD";
            this.radVHD.Size = new System.Drawing.Size(48, 17);
            this.radVHD.TabIndex = 6;
            this.radVHD.Text = "VHD";
            this.radVHD.UseVisualStyleBackColor = true;
            this.radVHD.CheckedChanged += new System.EventHandler(this.radVHD_CheckedChanged);
            // 
            // radVDK
            // 
            this.radVDK.AutoSize = true;
            this.radVDK.Location = new System.Drawing.Point(14, 90);
            this.radVDK.Name = "radVDK";
            this.radVDK.Size = new System.Drawing.Size(47, 17);
            this.radVDK.TabIndex = 5;
            this.radVDK.Text = "VDK";
            this.radVDK.UseVisualStyleBackColor = true;
            this.radVDK.CheckedChanged += new System.EventHandler(this.radVDK_CheckedChanged);
            // 
            // radOS9
            // 
            this.radOS9.AutoSize = true;
            this.radOS9.Location = new System.Drawing.Point(14, 67);
            this.radOS9.Name = "radOS9";
            this.radOS9.Size = new System.Drawing.Size(46, 17);
            this.radOS9.TabIndex = 4;
            this.radOS9.Text = "OS9";
            this.radOS9.UseVisualStyleBackColor = true;
            this.radOS9.CheckedChanged += new System.EventHandler(this.radOS9_CheckedChanged);
            // 
            // radJVC
            // 
            this.radJVC.AutoSize = true;
            this.radJVC.Checked = true;
            this.radJVC.Location = new System.Drawing.Point(14, 44);
            this.radJVC.Name = "radJVC";
            this.radJVC.Size = new System.Drawing.Size(44, 17);
            this.radJVC.TabIndex = 3;
            this.radJVC.TabStop = true;
            this.radJVC.Text = "JVC";
            this.radJVC.UseVisualStyleBackColor = true;
            this.radJVC.CheckedChanged += new System.EventHandler(this.radJVC_CheckedChanged);
            // 
            // radDMK
            // 
            this.radDMK.AutoSize = true;
            this.radDMK.Location = new System.Drawing.Point(14, 21);
            this.radDMK.Name = "radDMK";
            this.radDMK.Size = new System.Drawing.Size(49, 17);
            this.radDMK.TabIndex = 2;
            this.radDMK.Text = "DMK";
            this.radDMK.UseVisualStyleBackColor = true;
            this.radDMK.CheckedChanged += new System.EventHandler(this.radDMK_CheckedChanged);
            // 
            // grpDSK
            // 
            this.grpDSK.Controls.Add(this.chkDS);
            this.grpDSK.Controls.Add(this.rad80);
            this.grpDSK.Controls.Add(this.rad40);
            this.grpDSK.Controls.Add(this.rad35);
            this.grpDSK.Location = new System.Drawing.Point(108, 47);
            this.grpDSK.Name = "grpDSK";
            this.grpDSK.Size = new System.Drawing.Size(74, 138);
            this.grpDSK.TabIndex = 3;
            this.grpDSK.TabStop = false;
            this.grpDSK.Text = "Tracks";
            // 
            // chkDS
            // 
            this.chkDS.AutoSize = true;
            this.chkDS.Location = new System.Drawing.Point(6, 100);
            this.chkDS.Name = "chkDS";
            this.chkDS.Size = new System.Drawing.Size(60, 30);
            this.chkDS.TabIndex = 10;
            this.chkDS.Text = "Double\r\nSided";
            this.chkDS.UseVisualStyleBackColor = true;
            this.chkDS.CheckedChanged += new System.EventHandler(this.chkDS_CheckedChanged);
            // 
            // rad80
            // 
            this.rad80.AutoSize = true;
            this.rad80.Location = new System.Drawing.Point(16, 65);
            this.rad80.Name = "rad80";
            this.rad80.Size = new System.Drawing.Size(37, 17);
            this.rad80.TabIndex = 9;
            this.rad80.Text = "80";
            this.rad80.UseVisualStyleBackColor = true;
            this.rad80.CheckedChanged += new System.EventHandler(this.rad80_CheckedChanged);
            // 
            // rad40
            // 
            this.rad40.AutoSize = true;
            this.rad40.Location = new System.Drawing.Point(16, 42);
            this.rad40.Name = "rad40";
            this.rad40.Size = new System.Drawing.Size(37, 17);
            this.rad40.TabIndex = 8;
            this.rad40.Text = "40";
            this.rad40.UseVisualStyleBackColor = true;
            this.rad40.CheckedChanged += new System.EventHandler(this.rad40_CheckedChanged);
            // 
            // rad35
            // 
            this.rad35.AutoSize = true;
            this.rad35.Checked = true;
            this.rad35.Location = new System.Drawing.Point(16, 19);
            this.rad35.Name = "rad35";
            this.rad35.Size = new System.Drawing.Size(37, 17);
            this.rad35.TabIndex = 7;
            this.rad35.TabStop = true;
            this.rad35.Text = "35";
            this.rad35.UseVisualStyleBackColor = true;
            this.rad35.CheckedChanged += new System.EventHandler(this.rad35_CheckedChanged);
            // 
            // cmdSave
            // 
            this.cmdSave.Location = new System.Drawing.Point(197, 131);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(75, 23);
            this.cmdSave.TabIndex = 16;
            this.cmdSave.Text = "Save";
            this.cmdSave.UseVisualStyleBackColor = true;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(197, 162);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 17;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radOS_9);
            this.groupBox3.Controls.Add(this.radRSDOS);
            this.groupBox3.Location = new System.Drawing.Point(188, 47);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(84, 78);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Format";
            // 
            // radOS_9
            // 
            this.radOS_9.AutoSize = true;
            this.radOS_9.Location = new System.Drawing.Point(9, 44);
            this.radOS_9.Name = "radOS_9";
            this.radOS_9.Size = new System.Drawing.Size(49, 17);
            this.radOS_9.TabIndex = 15;
            this.radOS_9.Text = "OS-9";
            this.radOS_9.UseVisualStyleBackColor = true;
            // 
            // radRSDOS
            // 
            this.radRSDOS.AutoSize = true;
            this.radRSDOS.Checked = true;
            this.radRSDOS.Location = new System.Drawing.Point(9, 21);
            this.radRSDOS.Name = "radRSDOS";
            this.radRSDOS.Size = new System.Drawing.Size(63, 17);
            this.radRSDOS.TabIndex = 14;
            this.radRSDOS.TabStop = true;
            this.radRSDOS.Text = "RSDOS";
            this.radRSDOS.UseVisualStyleBackColor = true;
            // 
            // grpHD
            // 
            this.grpHD.Controls.Add(this.txtSectors);
            this.grpHD.Controls.Add(this.label3);
            this.grpHD.Controls.Add(this.txtHeads);
            this.grpHD.Controls.Add(this.txtTracks);
            this.grpHD.Controls.Add(this.label2);
            this.grpHD.Controls.Add(this.label1);
            this.grpHD.Location = new System.Drawing.Point(108, 47);
            this.grpHD.Name = "grpHD";
            this.grpHD.Size = new System.Drawing.Size(74, 138);
            this.grpHD.TabIndex = 4;
            this.grpHD.TabStop = false;
            this.grpHD.Visible = false;
            // 
            // txtSectors
            // 
            this.txtSectors.Location = new System.Drawing.Point(14, 110);
            this.txtSectors.MaxLength = 4;
            this.txtSectors.Name = "txtSectors";
            this.txtSectors.Size = new System.Drawing.Size(35, 20);
            this.txtSectors.TabIndex = 13;
            this.txtSectors.Text = "18";
            this.txtSectors.TextChanged += new System.EventHandler(this.txtSectors_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 94);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Sectors";
            // 
            // txtHeads
            // 
            this.txtHeads.Location = new System.Drawing.Point(12, 32);
            this.txtHeads.MaxLength = 4;
            this.txtHeads.Name = "txtHeads";
            this.txtHeads.Size = new System.Drawing.Size(38, 20);
            this.txtHeads.TabIndex = 11;
            this.txtHeads.Text = "1";
            this.txtHeads.TextChanged += new System.EventHandler(this.txtHeads_TextChanged);
            // 
            // txtTracks
            // 
            this.txtTracks.Location = new System.Drawing.Point(14, 71);
            this.txtTracks.MaxLength = 4;
            this.txtTracks.Name = "txtTracks";
            this.txtTracks.Size = new System.Drawing.Size(35, 20);
            this.txtTracks.TabIndex = 12;
            this.txtTracks.Text = "40";
            this.txtTracks.TextChanged += new System.EventHandler(this.txtTracks_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Heads";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Tracks";
            // 
            // lblDiskSize
            // 
            this.lblDiskSize.AutoSize = true;
            this.lblDiskSize.Location = new System.Drawing.Point(13, 198);
            this.lblDiskSize.Name = "lblDiskSize";
            this.lblDiskSize.Size = new System.Drawing.Size(91, 13);
            this.lblDiskSize.TabIndex = 8;
            this.lblDiskSize.Text = "Disk Size: 0 bytes";
            this.lblDiskSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // NewDisk
            // 
            this.AcceptButton = this.cmdSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(290, 220);
            this.Controls.Add(this.lblDiskSize);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.grpHD);
            this.Controls.Add(this.grpDSK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmdSaveAs);
            this.Controls.Add(this.txtFilename);
            this.Name = "NewDisk";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New  Virtual Disk";
            this.Load += new System.EventHandler(this.NewDisk_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpDSK.ResumeLayout(false);
            this.grpDSK.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.grpHD.ResumeLayout(false);
            this.grpHD.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        System.ComponentModel.IContainer components = null;

        public NewDisk()
        {
            InitializeComponent();
		
        }
	
        /// <summary>
        /// Runs on every change of radVHD's checked state, shows the heads, tracks and sectors
        /// panel, and refreshes the size, because VHD sizes come from the text boxes.
        /// </summary>
        private void radVHD_CheckedChanged(object sender, EventArgs e)
        {
            grpDSK.Visible = false;
            grpHD.Visible = true;
            UpdateDiskSize();
        }
	
        /// <summary>
        /// Like the JVC, OS9 and VDK handlers, this only swaps the panels back; the size label is
        /// refreshed by VHD's own handler when VHD is unchecked.
        /// </summary>
        private void radDMK_CheckedChanged(object sender, EventArgs e)
        {
            grpHD.Visible = false;
            grpDSK.Visible = true;
        }
	
        private void radJVC_CheckedChanged(object sender, EventArgs e)
        {
            grpHD.Visible = false;
            grpDSK.Visible = true;
        }
	
        private void radOS9_CheckedChanged(object sender, EventArgs e)
        {
            grpHD.Visible = false;
            grpDSK.Visible = true;
        }
	
        private void radVDK_CheckedChanged(object sender, EventArgs e)
        {
            grpHD.Visible = false;
            grpDSK.Visible = true;
        }
	
        /// <summary>
        /// Sets the dialog's start folder from the current text: the text itself if it names a
        /// folder, otherwise its parent folder if that exists; on OK the chosen path replaces the
        /// text.
        /// </summary>
        private void cmdSaveAs_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog fDialog;
            System.Windows.Forms.DialogResult dr;
            string path;
            fDialog = new System.Windows.Forms.SaveFileDialog();
            fDialog.Filter = "CoCo Virtual Disk Files (*.dsk;*.dmk;*.os9;*.vdk;*.vhd)|*.dsk;*.dmk;*.os9;*.vdk;*.vhd";
            fDialog.OverwritePrompt = true;
		
            if (txtFilename.Text != string.Empty)
            {
                if (System.IO.Directory.Exists(txtFilename.Text))
                {
                    fDialog.InitialDirectory = txtFilename.Text;
                }
                else
                {
                    // For a bare file name such as "a.dsk" this returns an empty string, so no
                    // start folder is set.
                    path = System.IO.Path.GetDirectoryName(txtFilename.Text); // Extract the file path
                    if (path != string.Empty)
                    {
                        if (System.IO.Directory.Exists(path))
                        {
                            fDialog.InitialDirectory = path;
                        }
                    }
                }
            }
		
            dr = fDialog.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                txtFilename.Text = fDialog.FileName;
            }
		
        }
	
        private void cmdSave_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.DialogResult r;
            int intHeads = 1;
            int intTracks = 0;
            int intSectors = 18;
            long DiskSize;
            string Extension;
		
            if (txtFilename.Text != string.Empty)
            {
                // A bare file name gives an empty folder name, which Directory.Exists reports as
                // missing, so Save then does nothing.
                if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(txtFilename.Text)))
                {
                    if (radVHD.Checked == true)
                    {
                        // Any non-numeric VHD field returns without a message and leaves the
                        // dialog open.
                        if (int.TryParse(txtHeads.Text, out intHeads) == false)
                        {
                            return;
                        }
                        if (int.TryParse(txtTracks.Text, out intTracks) == false)
                        {
                            return;
                        }
                        if (int.TryParse(txtSectors.Text, out intSectors) == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Non-VHD types keep 18 sectors and 1 head unless Double Sided is checked.
                        if (chkDS.Checked)
                        {
                            intHeads = 2;
                        }
                        if (rad35.Checked)
                        {
                            intTracks = 35;
                        }
                        if (rad40.Checked)
                        {
                            intTracks = 40;
                        }
                        if (rad80.Checked)
                        {
                            intTracks = 80;
                        }
                    }
				
                    // Size is heads × tracks × sectors × 256 bytes per sector, e.g. 2 × 40 × 18 ×
                    // 256 = 368,640, worked out in long; an image holds at most int.MaxValue bytes.
                    DiskSize = (long)intHeads * intTracks * intSectors * 256;
                    // A size of zero or one beyond int.MaxValue leaves the dialog open without a
                    // message.
                    if (DiskSize > 0 && DiskSize <= int.MaxValue)
                    {
                        // Upper-casing makes the extension test case-insensitive, so ".dmk"
                        // matches ".DMK".
                        Extension = System.IO.Path.GetExtension(txtFilename.Text).ToUpper(); // extract extension
                        // DMK accepts either .DMK or .DSK, JVC accepts only .DSK, and each other
                        // type needs its own extension.
                        if ((radJVC.Checked && Extension != ".DSK") || (radDMK.Checked && Extension != ".DMK" && Extension != ".DSK") || (radOS9.Checked && Extension != ".OS9") || (radVDK.Checked && Extension != ".VDK") || (radVHD.Checked && Extension != ".VHD"))
                        {
                            r = MessageBox.Show("File extension does not match format, continue", "Extension Mismatch", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                            // Answering No leaves the dialog open so the name or type can be
                            // changed.
                            if (r == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Setting DialogResult on a form shown modally closes it with that
                                // result.
                                DialogResult = System.Windows.Forms.DialogResult.OK;
                            }
                        }
                        else
                        {
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                        }
                    }
                }
            }
        }
	
        /// <summary>
        /// This and the other text, track and sides handlers all recompute the size label through
        /// UpdateDiskSize.
        /// </summary>
        private void txtHeads_TextChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        /// <summary>
        /// Uses the same heads, tracks and sectors rules as cmdSave_Click, so the label shows
        /// invalid exactly when Save would refuse the size.
        /// </summary>
        private void UpdateDiskSize()
        {
		
            long DiskSize = 0;
            int intHeads = 1;
            int intTracks = 0;
            int intSectors = 18;
		
            if (radVHD.Checked == true)
            {
                // A failed TryParse sets its value to 0, so any unreadable field gives a size of 0
                // and the invalid message.
                int.TryParse(txtHeads.Text, out intHeads);
                int.TryParse(txtTracks.Text, out intTracks);
                int.TryParse(txtSectors.Text, out intSectors);
            }
            else
            {
                if (chkDS.Checked) 
                { 
                    intHeads = 2;
                }
                if (rad35.Checked) {
                    intTracks = 35; 
                }
                if (rad40.Checked) {
                    intTracks = 40; 
                }
                if (rad80.Checked) {
                    intTracks = 80; 
                }
            }
		
            DiskSize = (long)intHeads * intTracks * intSectors * 256;
		
            if (DiskSize > 0 && DiskSize <= int.MaxValue)
            {
                // The range check allows the size to be passed as an int; for example 1 × 40 × 18
                // × 256 = 184,320 shows as "Disk Size: 184,320 (180 KB)".
                lblDiskSize.Text = string.Format("Disk Size: {0:N0} ({1})", DiskSize, ReadableSize((int)DiskSize));
            }
            else
            {
                lblDiskSize.Text = "Disk Size: *Invalid Disk Format*";
            }
		
        }
	
        private void txtTracks_TextChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        private void txtSectors_TextChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        private void rad35_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        private void rad40_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        private void rad80_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        private void chkDS_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
        /// <summary>
        /// Replaces the placeholder "0 bytes" text with the size for the default choices, 1 × 35 ×
        /// 18 × 256 = 161,280.
        /// </summary>
        private void NewDisk_Load(object sender, EventArgs e)
        {
            UpdateDiskSize();
        }
	
		
        /// <summary>
        /// Picks the unit as the floor of the size's base-1024 logarithm, divides by 1024 to that
        /// power and rounds to one decimal; for example 368,640 gives a magnitude of 1 and returns
        /// "360 KB".
        /// </summary>
        public static string ReadableSize(int Size)
        {
            string[] SizeSuffixes = {"B", "KB", "MB", "GB", "TB", "PB", "EB"};
            // Zero is handled first because the logarithm of 0 is negative infinity and cannot
            // index the suffixes.
            if (Size == 0)
            {
                return "0" + SizeSuffixes[0];
            }

            // The absolute value is used for the logarithm, and the sign is put back on the
            // rounded number when the string is built.
            long myByte = System.Math.Abs(Size);
            int mag = (int)System.Math.Floor(System.Math.Log(myByte, 1024));
            double adjustedSize = System.Math.Round(myByte / Math.Pow(1024, mag), 1);

            return (System.Math.Sign(Size) * adjustedSize) + " " + SizeSuffixes[mag];
        }
    }
}
