using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace EmuDisk
{
    /// <summary>
    /// The files dragged out of a viewer. Another viewer reads m_SelectedItems; a shell drop
    /// target asks for "FileGroupDescriptorW" and then "FileContents" for each file in turn.
    /// </summary>
    class DataObjectEx : DataObject
    {
        public struct SelectedItem
        {
            public string FileName;
            public int LSN;
            public bool IsDirectory;
            public DateTime WriteTime;
            public DateTime CreateTime;
            public byte Attr;
            public int Owner;
            public long FileSize;
            public byte[] FileData;
            public byte FileType;
            public byte AsciiFlag;
        }

        public SelectedItem[] m_SelectedItems;
        private int m_lindex = 0;

        public DataObjectEx(SelectedItem[] SelectedItems)
        {
            m_SelectedItems = SelectedItems;
        }

        public override object GetData(string format, bool autoConvert)
        {
            if (format == "FileGroupDescriptorW")
            {
                m_lindex = 0;
                return GetFileGroupDescriptor();
            }

            if (format == "FileContents")
            {
                // Directories have no contents, so each request gives the next file's data.
                while (m_lindex < m_SelectedItems.Length && m_SelectedItems[m_lindex].IsDirectory)
                    m_lindex++;
                if (m_lindex >= m_SelectedItems.Length)
                    return null;
                return new MemoryStream(m_SelectedItems[m_lindex++].FileData);
            }

            return base.GetData(format, autoConvert);
        }

        /// <summary>
        /// A FILEGROUPDESCRIPTORW: the item count, then a 592-byte FILEDESCRIPTORW per item with
        /// attributes, times, size and a 260-character name.
        /// </summary>
        private MemoryStream GetFileGroupDescriptor()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(m_SelectedItems.Length);
            foreach (SelectedItem item in m_SelectedItems)
            {
                // FD_ATTRIBUTES, FD_CREATETIME, FD_WRITESTIME, FD_FILESIZE, FD_PROGRESSUI and
                // FD_UNICODE.
                writer.Write(0x8000406C);
                writer.Write(new byte[32]);
                writer.Write(item.IsDirectory ? 0x10 : 0x80);
                writer.Write(item.CreateTime.ToFileTime());
                writer.Write(item.WriteTime.ToFileTime());
                writer.Write(item.WriteTime.ToFileTime());
                writer.Write((int)(item.FileSize >> 32));
                writer.Write((int)(item.FileSize & 0xFFFFFFFF));

                byte[] name = new byte[520];
                name.Replace(0, Encoding.Unicode.GetBytes(item.FileName));
                name[518] = name[519] = 0;
                writer.Write(name);
            }

            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
