/*
 * Draws a hex dump of an IByteProvider, one row per 16 bytes, and edits it one nibble at a time
 * from the keyboard. The caret is a byte index plus a CharacterPosition of 0 for the high nibble
 * or 1 for the low. It may rest at the index equal to Length, so typing there appends a byte. The
 * key, click and typing handlers all move the caret through MoveCaret, which clamps it and scrolls
 * topLine. UpdateScrollBar keeps topLine and the scroll bar in step, and OnPaint draws only the
 * rows from topLine down.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace EmuDisk
{
    /// <summary>
    /// Shows the bytes of a byte provider as offset, hex and character columns, 16 bytes a line,
    /// and lets the hex digits be overwritten at a caret.
    /// </summary>
    public class HexBox : Control
    {
        /// <summary>
        /// Column layout of a row: the eight-digit offset and two spaces fill columns 0 to 9. Each
        /// byte then takes three columns (two digits and a space) from HexColumn. The characters
        /// start one column after the hex block, at 10 + 48 + 1 = 59.
        /// </summary>
        private const int BytesPerLine = 16;
        private const int HexColumn = 10;
        private const int CharColumn = HexColumn + BytesPerLine * 3 + 1;

        private IByteProvider byteProvider;
        private IByteCharConverter converter = new DefaultByteCharConverter();
        private HexCasing hexCasing = HexCasing.Upper;
        /// <summary>
        /// The caret is a byte index plus a nibble position, 0 for the high nibble and 1 for the
        /// low.
        /// </summary>
        private BytePositionInfo caret;
        /// <summary>
        /// This is the first row drawn; the scroll bar's Value mirrors it.
        /// </summary>
        private long topLine;
        /// <summary>
        /// Pixel width of one character, used to map between text columns and pixels. It is 0 until
        /// OnFontChanged measures it.
        /// </summary>
        private float charWidth;
        private VScrollBar vScrollBar = new VScrollBar();

        public HexBox()
        {
            // Double buffering with all painting done in WM_PAINT avoids flicker when the whole
            // view is redrawn. ResizeRedraw repaints on every size change, and Selectable lets the
            // control take focus for key input.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            // A monospaced font keeps every character the same width, which the column arithmetic
            // with charWidth depends on.
            Font = new Font(FontFamily.GenericMonospace, 9f);
            vScrollBar.Dock = DockStyle.Right;
            vScrollBar.Scroll += new ScrollEventHandler(vScrollBar_Scroll);
            Controls.Add(vScrollBar);
        }

        /// <summary>
        /// The bytes shown. Setting it moves the caret and the view to the start.
        /// </summary>
        public IByteProvider ByteProvider
        {
            get
            {
                return byteProvider;
            }
            set
            {
                // Handlers are removed from the old provider so its changes no longer repaint this
                // control.
                if (byteProvider != null)
                {
                    byteProvider.Changed -= new EventHandler(byteProvider_Changed);
                    byteProvider.LengthChanged -= new EventHandler(byteProvider_LengthChanged);
                }

                byteProvider = value;
                caret = new BytePositionInfo(0, 0);
                topLine = 0;
                if (byteProvider != null)
                {
                    byteProvider.Changed += new EventHandler(byteProvider_Changed);
                    byteProvider.LengthChanged += new EventHandler(byteProvider_LengthChanged);
                }

                UpdateScrollBar();
                Invalidate();
            }
        }

        public HexCasing HexCasing
        {
            get
            {
                return hexCasing;
            }
            set
            {
                hexCasing = value;
                Invalidate();
            }
        }

        private string Digits
        {
            get
            {
                // Format string that prints one byte as exactly two hex digits in the chosen case.
                return hexCasing == HexCasing.Upper ? "X2" : "x2";
            }
        }

        private long Length
        {
            get
            {
                return byteProvider == null ? 0 : byteProvider.Length;
            }
        }

        /// <summary>
        /// One line more than the data fills when the length is a multiple of 16, so the caret can
        /// sit just past the end.
        /// </summary>
        private long Lines
        {
            get
            {
                // For example, Length 32 gives 3 lines, Length 33 also gives 3, and Length 0 gives
                // 1.
                return Length / BytesPerLine + 1;
            }
        }

        private int VisibleLines
        {
            get
            {
                // The result is at least one line even when the control is shorter than one font
                // height, so paging never moves by zero lines.
                return Math.Max(1, ClientSize.Height / Font.Height);
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The width of sixteen zeros is divided by sixteen, which spreads out the rounding of
            // a single measurement. NoPadding matches how OnPaint draws.
            charWidth = TextRenderer.MeasureText(new string('0', BytesPerLine), Font, Size.Empty, TextFormatFlags.NoPadding).Width / (float)BytesPerLine;
            UpdateScrollBar();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // These keys are otherwise taken for focus navigation before OnKeyDown sees them.
            // Returning true delivers them to the control.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                case Keys.Delete:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Left and Right move one nibble, Up and Down one line, PageUp and PageDown one screen,
        /// Home and End to the first and last byte of the line; the caret may rest one byte past
        /// the end.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            long index = caret.Index;
            // This is the first index of the caret's row; for example, index 37 gives 32.
            long lineStart = index - index % BytesPerLine;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // From a low nibble, Left goes to the high nibble of the same byte. From a
                    // high nibble it goes to the low nibble of the previous byte, and at index 0
                    // it stays put.
                    if (caret.CharacterPosition == 1)
                    {
                        MoveCaret(index, 0);
                    }
                    else if (index > 0)
                    {
                        MoveCaret(index - 1, 1);
                    }
                    break;
                case Keys.Right:
                    Advance();
                    break;
                case Keys.Up:
                    // Vertical moves keep the nibble position. MoveCaret clamps a result below 0
                    // to 0 and one past the end to Length.
                    MoveCaret(index - BytesPerLine, caret.CharacterPosition);
                    break;
                case Keys.Down:
                    MoveCaret(index + BytesPerLine, caret.CharacterPosition);
                    break;
                case Keys.PageUp:
                    MoveCaret(index - BytesPerLine * VisibleLines, caret.CharacterPosition);
                    break;
                case Keys.PageDown:
                    MoveCaret(index + BytesPerLine * VisibleLines, caret.CharacterPosition);
                    break;
                case Keys.Home:
                    MoveCaret(lineStart, 0);
                    break;
                case Keys.End:
                    // With Length 20 and index 17, this gives min(32, 20) - 1 = 19. An empty
                    // provider asks for index -1, which MoveCaret turns into 0.
                    MoveCaret(Math.Min(lineStart + BytesPerLine, Length) - 1, 1);
                    break;
                case Keys.Delete:
                    // Delete needs a byte under the caret and a provider that allows deletion. The
                    // caret then stays at the same index, which now holds the byte that followed.
                    if (byteProvider != null && index < Length && byteProvider.SupportsDeleteBytes())
                    {
                        byteProvider.DeleteBytes(index, 1);
                        MoveCaret(index, 0);
                    }
                    break;
                default:
                    return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// A hex digit replaces the nibble under the caret, writing past the end grows the
        /// provider, and the caret moves to the next nibble.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Uri.IsHexDigit accepts 0-9, a-f and A-F; any other character gives -1 and is
            // ignored.
            int nibble = Uri.IsHexDigit(e.KeyChar) ? Convert.ToInt32(e.KeyChar.ToString(), 16) : -1;
            if (nibble < 0 || byteProvider == null || !byteProvider.SupportsWriteByte())
            {
                return;
            }

            long index = caret.Index;
            // At the end-of-data position there is no byte to read, so the edit starts from 0. For
            // example, typing 7 on the high nibble of 0x3C gives (0x3C & 0x0F) | 0x70 = 0x7C; on
            // the low nibble it gives 0x37.
            int value = index < Length ? byteProvider.ReadByte(index) : 0;
            if (caret.CharacterPosition == 0)
            {
                value = (value & 0x0f) | (nibble << 4);
            }
            else
            {
                value = (value & 0xf0) | nibble;
            }

            byteProvider.WriteByte(index, (byte)value);
            Advance();
            e.Handled = true;
        }

        /// <summary>
        /// A click on the hex column puts the caret on the nibble under the pointer; the space
        /// after a byte counts as its low nibble.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // Pixel x becomes a text column counted from the start of the hex block. Clicks on the
            // offset or character columns are ignored.
            int column = (int)(e.X / charWidth) - HexColumn;
            if (column < 0 || column >= BytesPerLine * 3)
            {
                return;
            }

            // The row comes from y plus topLine, the byte from column / 3, and the nibble from
            // column % 3. For example, column 7 is byte 2 with remainder 1, the low nibble. A
            // click below the data is clamped to Length by MoveCaret.
            long index = (topLine + e.Y / Font.Height) * BytesPerLine + column / 3;
            MoveCaret(index, column % 3 == 0 ? 0 : 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (byteProvider == null)
            {
                return;
            }

            string digits = Digits;
            // Rows run up to VisibleLines inclusive, so a partly visible last row is drawn too.
            // Drawing stops at the first row that starts at or past Length.
            for (int row = 0; row <= VisibleLines; row++)
            {
                long start = (topLine + row) * BytesPerLine;
                if (start >= Length)
                {
                    break;
                }

                StringBuilder hex = new StringBuilder();
                StringBuilder chars = new StringBuilder();
                for (long i = start; i < start + BytesPerLine && i < Length; i++)
                {
                    byte b = byteProvider.ReadByte(i);
                    hex.Append(b.ToString(digits)).Append(' ');
                    chars.Append(converter.ToChar(b));
                }

                // The hex block is padded to 49 characters so a short last row keeps its
                // characters in the same column as full rows.
                string text = start.ToString(hexCasing == HexCasing.Upper ? "X8" : "x8") + "  " + hex.ToString().PadRight(BytesPerLine * 3 + 1) + chars.ToString();
                TextRenderer.DrawText(e.Graphics, text, Font, new Point(0, row * Font.Height), ForeColor, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
            }

            // The caret is the nibble under it drawn in the highlight colours.
            long caretRow = caret.Index / BytesPerLine - topLine;
            if (caretRow >= 0 && caretRow <= VisibleLines)
            {
                // For example, index 37 on its low nibble gives column 10 + 5 * 3 + 1 = 26.
                int column = HexColumn + (int)(caret.Index % BytesPerLine) * 3 + caret.CharacterPosition;
                Rectangle box = new Rectangle((int)(column * charWidth), (int)caretRow * Font.Height, (int)Math.Ceiling(charWidth), Font.Height);
                // At the end-of-data position there is no digit, so a blank cell is highlighted.
                string nibble = caret.Index < Length ? byteProvider.ReadByte(caret.Index).ToString(digits).Substring(caret.CharacterPosition, 1) : " ";
                e.Graphics.FillRectangle(SystemBrushes.Highlight, box);
                TextRenderer.DrawText(e.Graphics, nibble, Font, box.Location, SystemColors.HighlightText, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
            }
        }

        private void Advance()
        {
            // A high nibble steps to the low nibble of the same byte; a low nibble steps to the
            // high nibble of the next byte.
            if (caret.CharacterPosition == 0)
            {
                MoveCaret(caret.Index, 1);
            }
            else
            {
                MoveCaret(caret.Index + 1, 0);
            }
        }

        /// <summary>
        /// Puts the caret at the index, kept between the start and one byte past the end, and
        /// scrolls so its line shows.
        /// </summary>
        private void MoveCaret(long Index, int CharacterPosition)
        {
            // The index is kept in 0..Length, and at Length only the high nibble is allowed.
            if (Index < 0)
            {
                Index = 0;
            }

            if (Index >= Length)
            {
                Index = Length;
                CharacterPosition = 0;
            }

            caret = new BytePositionInfo(Index, CharacterPosition);
            long line = Index / BytesPerLine;
            // The view scrolls only as far as needed: up so the caret's line is first, or down so
            // it is the last visible line.
            if (line < topLine)
            {
                topLine = line;
            }
            else if (line >= topLine + VisibleLines)
            {
                topLine = line - VisibleLines + 1;
            }

            UpdateScrollBar();
            Invalidate();
        }

        private void UpdateScrollBar()
        {
            // This is the largest top row that still fills the view; for example, 100 lines with
            // 20 visible gives 80. It also pulls topLine back into range after a shrink or resize.
            long maxTop = Math.Max(0, Lines - VisibleLines);
            topLine = Math.Min(topLine, maxTop);
            vScrollBar.Minimum = 0;
            vScrollBar.LargeChange = VisibleLines;
            // With LargeChange equal to one page, a scroll bar's highest reachable Value is
            // Maximum - LargeChange + 1, so the thumb can reach maxTop and no further.
            vScrollBar.Maximum = (int)(maxTop + VisibleLines - 1);
            vScrollBar.Value = (int)topLine;
        }

        private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling moves only the view, not the caret.
            topLine = e.NewValue;
            Invalidate();
        }

        private void byteProvider_Changed(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// A length change alters the line count, so the scroll range is recomputed.
        /// </summary>
        private void byteProvider_LengthChanged(object sender, EventArgs e)
        {
            UpdateScrollBar();
        }
    }
}
