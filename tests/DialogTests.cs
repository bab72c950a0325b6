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
