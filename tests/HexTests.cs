using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EmuDisk.Tests
{
    public class HexTests
    {
        // Keys go through the control's own keyboard handlers, as the message loop calls them.
        private static void Send(Control Box, string Handler, EventArgs Args)
        {
            typeof(Control).GetMethod(Handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { Args.GetType() }, null).Invoke(Box, new object[] { Args });
        }

        internal static void Press(Control Box, params object[] Strokes)
        {
            foreach (object k in Strokes)
            {
                if (k is char)
                {
                    Send(Box, "OnKeyPress", new KeyPressEventArgs((char)k));
                }
                else
                {
                    Send(Box, "OnKeyDown", new KeyEventArgs((Keys)k));
                }
            }
        }

        [Fact]
        public void DigitsArrowsAndDeleteEditTheProvider()
        {
            DynamicByteProvider provider = new DynamicByteProvider(new byte[] { 1, 2, 3 });
            int changed = 0, lengthChanged = 0;
            provider.Changed += (s, e) => changed++;
            provider.LengthChanged += (s, e) => lengthChanged++;
            using (HexBox box = new HexBox())
            {
                box.ByteProvider = provider;
                Press(box, '4', '1');
                Assert.Equal(0x41, provider.ReadByte(0));
                Assert.True(provider.HasChanges());

                // Left and Right step a nibble: back two and on one puts 'f' in byte 0's low nibble, 'e' in byte 1's high one.
                Press(box, Keys.Left, Keys.Left, Keys.Right, 'f', 'e');
                Assert.Equal(new byte[] { 0x4f, 0xe2, 3 }, provider.Bytes);

                Press(box, Keys.End, Keys.Delete);
                Assert.Equal(new byte[] { 0x4f, 0xe2 }, provider.Bytes);

                // The caret now rests past the end: typing grows the provider.
                Press(box, Keys.Delete, '7');
                Assert.Equal(new byte[] { 0x4f, 0xe2, 0x70 }, provider.Bytes);
                Assert.Equal(2, lengthChanged);
                Assert.Equal(6, changed);
            }

            provider.ApplyChanges();
            Assert.False(provider.HasChanges());
            provider.WriteByte(5, 9);
            Assert.Equal(new byte[] { 0x4f, 0xe2, 0x70, 0, 0, 9 }, provider.Bytes);
        }

        [Fact]
        public void UpDownAndPagesMoveByLines()
        {
            DynamicByteProvider provider = new DynamicByteProvider(new byte[100]);
            using (HexBox box = new HexBox())
            {
                box.ByteProvider = provider;
                box.Height = box.Font.Height * 4 + 2;
                // Four lines show, so a page is 64 bytes.
                Press(box, Keys.Down, '1', Keys.PageDown, '2', Keys.Up, Keys.Home, '3', Keys.PageUp, '4');
                Assert.Equal(new byte[] { 4, 0x10, 0x30, 2 }, new[] { 0, 16, 64, 80 }.Select(i => provider.ReadByte(i)));
            }
        }

        [Fact]
        public void CancelDropsTheEdit()
        {
            using (FileHexView frm = new FileHexView(new byte[] { 1, 2 }))
            {
                frm.Shown += (s, e) =>
                {
                    Press(frm.Controls.OfType<HexBox>().Single(), 'a', '5');
                    frm.CancelButton.PerformClick();
                };
                frm.ShowDialog();
                Assert.False(frm.dataChanged);
            }
        }
    }
}
