namespace EmuDisk
{
    /// <summary>
    /// Shows printable ASCII bytes as themselves and every other byte as a dot.
    /// </summary>
    public class DefaultByteCharConverter : IByteCharConverter
    {
        public char ToChar(byte b)
        {
            return b >= 0x20 && b <= 0x7e ? (char)b : '.';
        }

        public byte ToByte(char c)
        {
            return (byte)c;
        }
    }
}
