using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace EmuDisk.Tests
{
    public class DialogTests
    {
        private static T Find<T>(Form Form, string Name) where T : Control
        {
            return (T)Form.Controls.Find(Name, true)[0];
        }

        // Shows the form modally; once it is up, User acts on it and presses a button.
        private static DialogResult Run(Form Form, Action User)
        {
            Form.Shown += (s, e) => User();
            return Form.ShowDialog();
        }

        [Fact]
        public void OS9InfoGivesTheEditedAttributesOwnerAndDatesOnOKOnly()
        {
            DirectoryEntry de = new DirectoryEntry { AttrByte = 0x3f, Owner = 3, CreateDate = new DateTime(1999, 12, 31), ModifiedDate = new DateTime(2026, 5, 6, 7, 8, 0) };
            OS9FileInfoForm ff = new OS9FileInfoForm("HELLO", de);
            DialogResult res = Run(ff, () =>
            {
                Find<CheckBox>(ff, "chkBit7").Checked = true;
                Find<CheckBox>(ff, "chkBit0").Checked = false;
                Find<NumericUpDown>(ff, "numOwner").Value = 12;
                Find<DateTimePicker>(ff, "dtpModified").Value = new DateTime(2027, 1, 2, 3, 4, 0);
                Find<Button>(ff, "cmdOK").PerformClick();
            });

            Assert.Equal(DialogResult.OK, res);
            Assert.Equal(0xbe, ff.Attr);
            Assert.Equal(12, ff.Owner);
            Assert.Equal(new DateTime(1999, 12, 31), ff.CreatedDate);
            Assert.Equal(new DateTime(2027, 1, 2, 3, 4, 0), ff.ModifiedDate);

            OS9FileInfoForm cancelled = new OS9FileInfoForm("HELLO", de);
            Assert.Equal(DialogResult.Cancel, Run(cancelled, () => Find<Button>(cancelled, "cmdCancel").PerformClick()));
        }

        private static byte[] Line(int Next, int Number, params object[] Parts)
        {
            byte[] body = Parts.SelectMany(p => p is string ? Encoding.ASCII.GetBytes((string)p) : new[] { Convert.ToByte(p) }).ToArray();
            return new[] { (byte)(Next >> 8), (byte)Next, (byte)(Number >> 8), (byte)Number }.Concat(body).Concat(new byte[] { 0 }).ToArray();
        }

        [Fact]
        public void TokenizedProgramListsAsBasicReadOnly()
        {
            // 10 PRINT "HI" / 20 GOTO 10 / 300 IF RND(2)=1 THEN 10 ELSE 20, ELSE stored with a ':' in front.
            byte[] program = Line(0x2610, 10, 0x87, " \"HI\"")
                .Concat(Line(0x2618, 20, 0x81, 0xa5, " 10"))
                .Concat(Line(0x2630, 300, 0x85, " ", 0xff, 0x84, "(2)", 0xb3, "1 ", 0xa7, " 10 :", 0x84, " 20"))
                .Concat(new byte[] { 0, 0 }).ToArray();
            byte[] file = new byte[] { 0xff, 0, (byte)program.Length }.Concat(program).ToArray();

            TextBox txt = Find<TextBox>(new FileViewer(file, true), "txtData");

            Assert.Equal("10 PRINT \"HI\"\r\n20 GOTO 10\r\n300 IF RND(2)=1 THEN 10 ELSE 20\r\n", txt.Text);
            Assert.True(txt.ReadOnly);
        }
    }
}
