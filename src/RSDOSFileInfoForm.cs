/*
 * Shows a file's name and size and lets the user pick its RS-DOS file type and ASCII flag. OK
 * copies the choices into the public fields and closes with OK; Cancel leaves them unset.
 */
using System;
using System.Windows.Forms;

namespace EmuDisk
{
    class RSDOSFileInfoForm : Form
    {
        private Label lblName;
        private Label lblSize;
        private Label lblType;
        private ComboBox cboType;
        private CheckBox chkASCII;
        private Button cmdOK;
        private Button cmdCancel;

        /// <summary>
        /// These stay 0 unless OK is clicked, so read them only after an OK result.
        /// </summary>
        public byte FileType;
        public byte ASCIIFlag;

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
            this.lblType = new System.Windows.Forms.Label();
            this.cboType = new System.Windows.Forms.ComboBox();
            this.chkASCII = new System.Windows.Forms.CheckBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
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
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(12, 60);
            this.lblType.Name = "lblType";
            this.lblType.Text = "File Type";
            // 
            // cboType: the item index is the RS-DOS file type
            // 
            this.cboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboType.Items.AddRange(new object[] {
            "BASIC program",
            "BASIC data",
            "Machine language",
            "Text"});
            this.cboType.Location = new System.Drawing.Point(80, 57);
            this.cboType.Name = "cboType";
            this.cboType.Size = new System.Drawing.Size(140, 21);
            // 
            // chkASCII
            // 
            this.chkASCII.AutoSize = true;
            this.chkASCII.Location = new System.Drawing.Point(80, 88);
            this.chkASCII.Name = "chkASCII";
            this.chkASCII.Text = "ASCII";
            this.chkASCII.UseVisualStyleBackColor = true;
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(64, 120);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(145, 120);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // RSDOSFileInfoForm
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(232, 155);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.cboType);
            this.Controls.Add(this.chkASCII);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RSDOSFileInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Information";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        System.ComponentModel.IContainer components = null;

        public RSDOSFileInfoForm(string Name, int Size, byte FileType, byte ASCIIFlag)
        {
            InitializeComponent();
            lblName.Text = "Name: " + Name;
            lblSize.Text = string.Format("Size: {0:N0} bytes", Size);
            // The item index is the type, so a type above 3 throws.
            cboType.SelectedIndex = FileType;
            // Only 0xFF checks the box: a flag of 0x01 shows unchecked, and OK then writes 0x00.
            chkASCII.Checked = ASCIIFlag == 0xFF;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            FileType = (byte)cboType.SelectedIndex;
            ASCIIFlag = (byte)(chkASCII.Checked ? 0xFF : 0x00);
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
