/*
 * Holds a disk directory as an ordered list of entries, with lookup by filename or by position and
 * serialization back to bytes. Entries keep insertion order, and ToByteArray writes them in that
 * order as consecutive 32-byte slots. Public fields carry the directory's own sector number,
 * attribute byte, owner and timestamps, which start at the moment of creation.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace EmuDisk
{
    /// <summary>
    /// Class to handle disk directories.  When parsing, this class will take a byte array of size 32*n and parse the directory into the class.
    /// </summary>
    public class Directory : ICollection
    {
        private List<DirectoryEntry> direntries = new List<DirectoryEntry>();
        public int LSN = 0;
        public byte Attr = 0;
        public int Owner = 0;
        public DateTime ModifiedTime = DateTime.Now;
        public DateTime CreatedTime = DateTime.Now;

        /// <summary>
        /// Returns the first entry whose Filename equals Key by case-sensitive ordinal comparison,
        /// or null if none matches. Add does not reject duplicate names, so later same-named
        /// entries are reachable only by index.
        /// </summary>
        public DirectoryEntry this[string Key]
        {
            get
            {
                foreach (DirectoryEntry de in direntries)
                    if (de.Filename == Key)
                        return de;

                return null;
            }
        }

        public DirectoryEntry this[int Index]
        {
            get
            {
                return direntries[Index];
            }
        }

        public int Count
        {
            get
            {
                return direntries.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((ICollection)direntries).SyncRoot;
            }
        }

        public void Add(DirectoryEntry directoryEntry)
        {
            direntries.Add(directoryEntry);
        }

        public void Remove(string Key)
        {
            // Removes every entry with that filename, not just the first; an unknown name changes
            // nothing.
            direntries.RemoveAll(de => de.Filename == Key);
        }

        public byte[] ToByteArray()
        {
            byte[] result = new byte[direntries.Count * 32].Initialize(0);

            int i = 0;
            foreach (DirectoryEntry de in direntries)
            {
                result.Replace(i, de.ToByteArray());
                // Each entry gets its own 32-byte slot: with three entries the result is 96 bytes
                // and the entries start at offsets 0, 32 and 64.
                i += 32;
            }

            return result;
        }

        public IEnumerator GetEnumerator()
        {
            return direntries.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)direntries).CopyTo(array, index);
        }
    }
}
