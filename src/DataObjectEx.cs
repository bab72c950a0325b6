using System;
using System.Windows.Forms;

namespace EmuDisk
{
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

        public DataObjectEx(SelectedItem[] SelectedItems)
        {
            m_SelectedItems = SelectedItems;
        }
    }
}
