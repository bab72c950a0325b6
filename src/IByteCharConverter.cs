namespace EmuDisk
{
    /// <summary>
    /// Interface, which provide methods to convert chars to bytes and in reverse
    /// </summary>
    public interface IByteCharConverter
    {
        /// <summary>
        /// Converts a byte to a displayable char
        /// </summary>
        /// <param name="b">byte to convert</param>
        /// <returns>char the given byte converted to</returns>
        char ToChar(byte b);

        /// <summary>
        /// Converts a char back to a byte
        /// </summary>
        /// <param name="c">char to convert</param>
        /// <returns>byte the given char converted to</returns>
        byte ToByte(char c);
    }
}
