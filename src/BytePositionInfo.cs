using System;

namespace EmuDisk
{
    /// <summary>
    /// Represents a byte position in a certain hex box.
    /// </summary>
    internal struct BytePositionInfo
    {
        /// <summary>
        /// The position in character bytes.
        /// </summary>
        private int _characterPosition;

        /// <summary>
        /// The byte index represented by this position.
        /// </summary>
        private long _index;

        /// <summary>
        /// Initializes a new instance of the BytePositionInfo structure.
        /// </summary>
        /// <param name="index">The byte index represented by this position.</param>
        /// <param name="characterPosition">The position in character bytes.</param>
        public BytePositionInfo(long index, int characterPosition)
        {
            // Both values are set only here and have no setters, so moving means building a new
            // instance. A default instance holds index 0 and character position 0.
            _index = index;
            _characterPosition = characterPosition;
        }

        /// <summary>
        /// Gets the position in character bytes.
        /// </summary>
        public int CharacterPosition
        {
            get
            {
                return _characterPosition;
            }
        }

        /// <summary>
        /// Gets the byte index represented by this position.
        /// </summary>
        public long Index
        {
            get
            {
                return _index;
            }
        }
    }
}
