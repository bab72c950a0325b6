/*
 * Shows a modal dialog for one directory entry: name and size as labels, eight attribute check
 * boxes, an owner number and two dates, all filled from the DirectoryEntry in the constructor. On
 * OK, cmdOK_Click packs the boxes back into the Attr byte and copies the owner and dates into
 * public fields. The caller reads those fields after ShowDialog returns OK; Cancel leaves them
 * unset. Check box i stands for bit 7 - i, so index 0 is the top bit, 0x80.
 */
using System;
using System.Windows.Forms;

namespace EmuDisk
{
    class OS9FileInfoForm : Form
    {
        private Label lblName;
        private Label lblSize;
        private GroupBox grpAttr;
        private CheckBox[] chkAttr;
        private Label lblOwner;
        private NumericUpDown numOwner;
        private Label lblCreated;
        private DateTimePicker dtpCreated;
        private Label lblModified;
        private DateTimePicker dtpModified;
        private Button cmdOK;
        private Button cmdCancel;

        public byte Attr;
        /// <summary>
        /// The new modifier hides Form.Owner, so inside this class Owner is this number, not the
        /// owning form.
        /// </summary>
        public new int Owner;
        public DateTime CreatedDate;
        public DateTime ModifiedDate;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblSize = new System.Windows.Forms.Label();
            this.grpAttr = new System.Windows.Forms.GroupBox();
            this.chkAttr = new System.Windows.Forms.CheckBox[8];
            this.lblOwner = new System.Windows.Forms.Label();
            this.numOwner = new System.Windows.Forms.NumericUpDown();
            this.lblCreated = new System.Windows.Forms.Label();
            this.dtpCreated = new System.Windows.Forms.DateTimePicker();
            this.lblModified = new System.Windows.Forms.Label();
            this.dtpModified = new System.Windows.Forms.DateTimePicker();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.grpAttr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numOwner)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(12, 12);
            this.lblName.Name = "lblName";
            // 
            // lblSize
            // 
            this.lblSize.AutoSize = true;
            this.lblSize.Location = new System.Drawing.Point(12, 32);
            this.lblSize.Name = "lblSize";
            // 
            // grpAttr: one check box per attribute bit, chkBit7 (D) on the left to chkBit0 (r)
            // 
            for (int i = 0; i < 8; i++)
            {
                this.chkAttr[i] = new System.Windows.Forms.CheckBox();
                this.chkAttr[i].Location = new System.Drawing.Point(10 + i * 33, 18);
                this.chkAttr[i].Name = "chkBit" + (7 - i);
                this.chkAttr[i].Size = new System.Drawing.Size(32, 17);
                this.chkAttr[i].Text = "DSEWRewr".Substring(i, 1);
                this.grpAttr.Controls.Add(this.chkAttr[i]);
            }
            this.grpAttr.Location = new System.Drawing.Point(12, 55);
            this.grpAttr.Name = "grpAttr";
            this.grpAttr.Size = new System.Drawing.Size(276, 45);
            this.grpAttr.Text = "Attributes";
            // 
            // lblOwner
            // 
            this.lblOwner.AutoSize = true;
            this.lblOwner.Location = new System.Drawing.Point(12, 114);
            this.lblOwner.Name = "lblOwner";
            this.lblOwner.Text = "Owner";
            // 
            // numOwner
            // 
            this.numOwner.Location = new System.Drawing.Point(90, 112);
            this.numOwner.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numOwner.Name = "numOwner";
            this.numOwner.Size = new System.Drawing.Size(80, 20);
            // 
            // lblCreated
            // 
            this.lblCreated.AutoSize = true;
            this.lblCreated.Location = new System.Drawing.Point(12, 142);
            this.lblCreated.Name = "lblCreated";
            this.lblCreated.Text = "Created";
            // 
            // dtpCreated
            // 
            this.dtpCreated.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpCreated.Location = new System.Drawing.Point(90, 140);
            this.dtpCreated.Name = "dtpCreated";
            this.dtpCreated.Size = new System.Drawing.Size(150, 20);
            // 
            // lblModified
            // 
            this.lblModified.AutoSize = true;
            this.lblModified.Location = new System.Drawing.Point(12, 170);
            this.lblModified.Name = "lblModified";
            this.lblModified.Text = "Modified";
            // 
            // dtpModified
            // 
            this.dtpModified.CustomFormat = "yyyy-MM-dd HH:mm";
            this.dtpModified.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpModified.Location = new System.Drawing.Point(90, 168);
            this.dtpModified.Name = "dtpModified";
            this.dtpModified.Size = new System.Drawing.Size(150, 20);
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(132, 200);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(213, 200);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // OS9FileInfoForm
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(300, 235);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.grpAttr);
            this.Controls.Add(this.lblOwner);
            this.Controls.Add(this.numOwner);
            this.Controls.Add(this.lblCreated);
            this.Controls.Add(this.dtpCreated);
            this.Controls.Add(this.lblModified);
            this.Controls.Add(this.dtpModified);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OS9FileInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Information";
            this.grpAttr.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numOwner)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        System.ComponentModel.IContainer components = null;

        public OS9FileInfoForm(string Name, DirectoryEntry Entry)
        {
            InitializeComponent();
            lblName.Text = "Name: " + Name;
            lblSize.Text = string.Format("Size: {0:N0} bytes", Entry.Size);
            for (int i = 0; i < 8; i++)
            {
                // For example, i = 2 tests 0x80 >> 2 = 0x20.
                chkAttr[i].Checked = (Entry.AttrByte & (0x80 >> i)) != 0;
            }
            numOwner.Value = Entry.Owner;
            dtpCreated.Value = Entry.CreateDate;
            dtpModified.Value = Entry.ModifiedDate;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            Attr = 0;
            for (int i = 0; i < 8; i++)
            {
                if (chkAttr[i].Checked)
                {
                    Attr |= (byte)(0x80 >> i);
                }
            }
            Owner = (int)numOwner.Value;
            // Created keeps only the date part, matching its short-format picker, while Modified
            // keeps the time as well.
            CreatedDate = dtpCreated.Value.Date;
            ModifiedDate = dtpModified.Value;
            // Setting DialogResult closes the modal dialog, and ShowDialog returns this value.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
