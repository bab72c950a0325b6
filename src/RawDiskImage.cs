using System;
using System.IO;

namespace EmuDisk
{
    /// <summary>
    /// An image file opened for read and write, addressed by byte offset.
    /// </summary>
    class RawDiskImage
    {
        private FileStream stream = null;
        private string filename = null;

        public RawDiskImage()
        {
        }

        public RawDiskImage(string Filename)
        {
            filename = Filename;
            stream = new FileStream(Filename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
        }

        public string Filename
        {
            get { return filename; }
        }

        public int Length
        {
            // Setting the length grows the file with zero bytes or cuts it.
            get { return (int)stream.Length; }
            set { stream.SetLength(value); }
        }

        public byte[] ReadBytes(int Offset, int Count)
        {
            // Bytes past the end of the file read as 0.
            byte[] data = new byte[Count];
            if (Offset < stream.Length)
            {
                stream.Seek(Offset, SeekOrigin.Begin);
                int read = 0;
                while (read < Count)
                {
                    int n = stream.Read(data, read, Count - read);
                    if (n == 0) break;
                    read += n;
                }
            }
            return data;
        }

        public void WriteBytes(int Offset, byte[] Data)
        {
            stream.Seek(Offset, SeekOrigin.Begin);
            stream.Write(Data, 0, Data.Length);
            stream.Flush();
        }

        public void Create(string Filename, int Length)
        {
            // Any open file is closed, and a file of Length zero bytes replaces the named one.
            CloseDisk();
            filename = Filename;
            stream = new FileStream(Filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            stream.SetLength(Length);
        }

        public void CloseDisk()
        {
            if (stream != null)
                stream.Close();
            stream = null;
        }
    }
}
