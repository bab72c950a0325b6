using System;
using System.Collections.Generic;

namespace EmuDisk
{
    /// <summary>
    /// Byte provider that keeps the bytes in memory in a list that grows and shrinks as they are
    /// edited.
    /// </summary>
    public class DynamicByteProvider : IByteProvider
    {
        private bool hasChanges;
        private List<byte> bytes;

        public DynamicByteProvider(byte[] Data)
        {
            bytes = new List<byte>(Data);
        }

        public event EventHandler Changed;

        public event EventHandler LengthChanged;

        public List<byte> Bytes
        {
            get
            {
                return bytes;
            }
        }

        public long Length
        {
            get
            {
                return bytes.Count;
            }
        }

        public byte ReadByte(long index)
        {
            return bytes[(int)index];
        }

        /// <summary>
        /// Writing at or past the end first grows the list with zeros up to the index.
        /// </summary>
        public void WriteByte(long index, byte value)
        {
            if (index >= bytes.Count)
            {
                bytes.AddRange(new byte[index - bytes.Count + 1]);
                OnLengthChanged();
            }

            bytes[(int)index] = value;
            OnChanged();
        }

        public void InsertBytes(long index, byte[] bs)
        {
            bytes.InsertRange((int)index, bs);
            OnLengthChanged();
            OnChanged();
        }

        public void DeleteBytes(long index, long length)
        {
            bytes.RemoveRange((int)index, (int)length);
            OnLengthChanged();
            OnChanged();
        }

        public bool HasChanges()
        {
            return hasChanges;
        }

        /// <summary>
        /// The list is the source itself, so applying only clears the changed flag.
        /// </summary>
        public void ApplyChanges()
        {
            hasChanges = false;
        }

        public bool SupportsWriteByte()
        {
            return true;
        }

        public bool SupportsInsertBytes()
        {
            return true;
        }

        public bool SupportsDeleteBytes()
        {
            return true;
        }

        private void OnChanged()
        {
            hasChanges = true;
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        private void OnLengthChanged()
        {
            if (LengthChanged != null)
            {
                LengthChanged(this, EventArgs.Empty);
            }
        }
    }
}
