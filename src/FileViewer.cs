/*
 * Modal dialog that shows a file either as a read-only listing of a tokenized BASIC program or as
 * editable text. Bytes map one to one onto characters, with CR widened to CR LF for display and
 * narrowed back on Save. Save stores the text in data, sets dataChanged and closes with OK, and
 * callers read both afterwards.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace EmuDisk
{
    class FileViewer : Form
    {
        private TextBox txtData;
        private Button cmdSave;
        private Button cmdClose;

        public bool dataChanged = false;
        public byte[] data;

        // Color, Extended and Disk BASIC keywords, tokens 0x80 on.
        private static readonly string[] Keywords = ("FOR GO REM ' ELSE IF DATA PRINT ON INPUT END NEXT DIM READ RUN RESTORE " +
            "RETURN STOP POKE CONT LIST CLEAR NEW CLOAD CSAVE OPEN CLOSE LLIST SET RESET CLS MOTOR SOUND AUDIO EXEC " +
            "SKIPF TAB( TO SUB THEN NOT STEP OFF + - * / ^ AND OR > = < DEL EDIT TRON TROFF DEF LET LINE PCLS PSET " +
            "PRESET SCREEN PCLEAR COLOR CIRCLE PAINT GET PUT DRAW PCOPY PMODE PLAY DLOAD RENUM FN USING DIR DRIVE " +
            "FIELD FILES KILL LOAD LSET MERGE RENAME RSET SAVE WRITE VERIFY UNLOAD DSKINI BACKUP COPY DSKI$ DSKO$ DOS").Split(' ');

        // Functions, 0xFF followed by tokens 0x80 on.
        private static readonly string[] Functions = ("SGN INT ABS USR RND SIN PEEK LEN STR$ VAL ASC CHR$ EOF JOYSTK LEFT$ " +
            "RIGHT$ MID$ POINT INKEY$ MEM ATN COS TAN EXP FIX LOG POS SQR HEX$ VARPTR INSTR TIMER PPOINT STRING$ CVN " +
            "FREE LOC LOF MKN$ AS").Split(' ');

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
            this.txtData = new System.Windows.Forms.TextBox();
            this.cmdSave = new System.Windows.Forms.Button();
            this.cmdClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtData
            // 
            this.txtData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtData.Font = new System.Drawing.Font("Courier New", 9F);
            this.txtData.Location = new System.Drawing.Point(0, 0);
            this.txtData.MaxLength = 0;
            this.txtData.Multiline = true;
            this.txtData.Name = "txtData";
            this.txtData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtData.Size = new System.Drawing.Size(600, 365);
            this.txtData.WordWrap = false;
            // 
            // cmdSave
            // 
            this.cmdSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSave.Location = new System.Drawing.Point(432, 371);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(75, 23);
            this.cmdSave.Text = "Save";
            this.cmdSave.UseVisualStyleBackColor = true;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdClose
            // 
            this.cmdClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdClose.Location = new System.Drawing.Point(513, 371);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(75, 23);
            this.cmdClose.Text = "Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            // 
            // FileViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.txtData);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.cmdClose);
            this.Name = "FileViewer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Viewer";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        System.ComponentModel.IContainer components = null;

        public FileViewer(byte[] Data, bool Tokenized)
        {
            InitializeComponent();
            data = Data;
            if (Tokenized)
            {
                // Save would store listing text rather than tokens, so the listing is read-only
                // and Save is hidden.
                txtData.Text = List(Data);
                txtData.ReadOnly = true;
                cmdSave.Visible = false;
            }
            else
            {
                // CoCo text ends its lines with CR; the text box needs CR LF.
                txtData.Text = new string(Array.ConvertAll(Data, b => (char)b)).Replace("\r", "\r\n");
            }
            // Puts the caret at the start with nothing selected.
            txtData.Select(0, 0);
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            // Each character becomes one byte, which reverses the constructor's mapping.
            data = Array.ConvertAll(txtData.Text.Replace("\r\n", "\r").ToCharArray(), c => (byte)c);
            dataChanged = true;
            // Setting DialogResult on a modal form closes it.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Lists a tokenized BASIC program: after the 0xFF and 2-byte length, each line holds a
        /// 2-byte next-line address (0 ends the program), a 2-byte line number and its tokens up to
        /// a 0. Outside quotes, bytes from 0x80 are keywords, 0xFF then a byte a function, and the
        /// colon stored in front of ELSE and ' is left out.
        /// </summary>
        private static string List(byte[] Data)
        {
            StringBuilder sb = new StringBuilder();
            // The first line's next-line address starts at offset 3.
            int pos = 3;
            // Four bytes are needed for the address and the line number, and a zero address ends
            // the listing.
            while (pos + 3 < Data.Length && (Data[pos] | Data[pos + 1]) != 0)
            {
                // Bytes 0x00 0x0A give line number 10.
                sb.Append((Data[pos + 2] << 8) | Data[pos + 3]).Append(' ');
                pos += 4;
                bool quoted = false;
                while (pos < Data.Length && Data[pos] != 0)
                {
                    byte b = Data[pos++];
                    if (b == '"')
                    {
                        // The quote itself is below 0x80, so it is appended as text either way.
                        quoted = !quoted;
                    }
                    // 0x83 and 0x84 are the ' and ELSE tokens in Keywords, so a colon just before
                    // them is dropped.
                    if (!quoted && b == ':' && pos < Data.Length && (Data[pos] == 0x83 || Data[pos] == 0x84))
                    {
                        continue;
                    }
                    if (quoted || b < 0x80)
                    {
                        sb.Append((char)b);
                    }
                    else if (b == 0xFF)
                    {
                        // The byte after 0xFF is consumed here, so 0xFF 0x80 lists as SGN.
                        sb.Append(Token(Functions, Data[pos++]));
                    }
                    else
                    {
                        sb.Append(Token(Keywords, b));
                    }
                }
                // Steps over the 0 that ends the line.
                pos++;
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        private static string Token(string[] Table, byte Token)
        {
            // Bytes past the end of a table list as ?.
            return Token >= 0x80 && Token - 0x80 < Table.Length ? Table[Token - 0x80] : "?";
        }
    }
}
