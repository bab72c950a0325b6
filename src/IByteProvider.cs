using System;

namespace EmuDisk
{
    /// <summary>
    /// Implement this and make MyHexBox to a full Hexeditor
    /// Supply Bytes to edit and recieve Informed when Bytes changed
    /// </summary>
    public interface IByteProvider
    {
        #region Methods

        /// <summary>
        /// Reads one Byte at the specified index
        /// </summary>
        /// <param name="index">Index of the Byte</param>
        /// <returns>Byte readed</returns>
        byte ReadByte(long index);

        /// <summary>
        /// Writes one Byte at the specified index. Can be higher than 
        /// Length and then the ByteProvider should expand here.
        /// </summary>
        /// <param name="index">Index of the Byte</param>
        /// <param name="value">Value which should be used now</param>
        void WriteByte(long index, byte value);

        /// <summary>
        /// Inserts Bytes at the specified index
        /// </summary>
        /// <param name="index">Index of the Byte</param>
        /// <param name="bs">Bytes to insert</param>
        void InsertBytes(long index, byte[] bs);

        /// <summary>
        /// Removes bytes at the specified index
        /// </summary>
        /// <param name="index">Index of the Byte</param>
        /// <param name="length">Length of the Bytes</param>
        void DeleteBytes(long index, long length);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Length of Bytes.
        /// </summary>
        long Length { get; }

        #endregion

        #region Events

        /// <summary>
        /// Event Handler for LengthChanged. Should be issued if Length property wasr changed.
        /// </summary>
        event EventHandler LengthChanged;

        #endregion

        /// <summary>
        /// Checks if changes were maden
        /// </summary>
        /// <returns>True if changes were found</returns>
        bool HasChanges();

        /// <summary>
        /// Applays the changes to original source
        /// </summary>
        void ApplyChanges();

        /// <summary>
        /// Used to inform if this instance support Changes
        /// </summary>
        /// <returns>True if changes are supported else false</returns>
        bool SupportsWriteByte();

        /// <summary>
        /// Used to inform if this instance support InsertBytes
        /// </summary>
        /// <returns>True if InsertBytes is supported else false</returns>
        bool SupportsInsertBytes();

        /// <summary>
        /// Used to inform if this instance support DeleteBytes
        /// </summary>
        /// <returns>True if DeleteBytes is supported else false</returns>
        bool SupportsDeleteBytes();

        /// <summary>
        /// Used to indicate to MyHexBox that the Bytes have been changed
        /// </summary>
        event EventHandler Changed;
    }
}
