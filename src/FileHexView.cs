/*
 * Modal dialog that edits a byte array in a hex box. After OK, callers read data, and dataChanged
 * tells them whether the edits were taken.
 */
using System;
using System.Windows.Forms;

namespace EmuDisk
{
    class FileHexView : Form
    {
        private HexBox hexBox1;
        private Panel panel1;
        private Button cmdOK;
        private Button cmdCancel;
        private DynamicByteProvider provider;

        /// <summary>
        /// Stays false when the dialog is cancelled or when OK is pressed without edits.
        /// </summary>
        public bool dataChanged = false;
        public byte[] data;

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
            this.hexBox1 = new EmuDisk.HexBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // hexBox1
            // 
            this.hexBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hexBox1.Location = new System.Drawing.Point(0, 0);
            this.hexBox1.Name = "hexBox1";
            this.hexBox1.Size = new System.Drawing.Size(600, 367);
            this.hexBox1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmdOK);
            this.panel1.Controls.Add(this.cmdCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 367);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 33);
            this.panel1.TabIndex = 1;
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.Location = new System.Drawing.Point(432, 5);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(513, 5);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 3;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // FileHexView
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.hexBox1);
            this.Controls.Add(this.panel1);
            this.Name = "FileHexView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Hex View";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        System.ComponentModel.IContainer components = null;

        public FileHexView(byte[] Data)
        {
            InitializeComponent();
            data = Data;
            // The provider copies Data into its own list, so data keeps the original array until
            // OK.
            provider = new DynamicByteProvider(Data);
            hexBox1.ByteProvider = provider;
        }

        /// <summary>
        /// OK keeps the edits: the bytes are handed back only when the provider holds changes.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (provider.HasChanges())
            {
                data = provider.Bytes.ToArray();
                dataChanged = true;
                provider.ApplyChanges();
            }
        }
    }
}
