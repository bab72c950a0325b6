using System;
using System.Windows.Forms;

namespace EmuDisk
{
    class OS9FileInfoForm : Form
    {
        public byte Attr;
        public int Owner;
        public DateTime CreatedDate;
        public DateTime ModifiedDate;

        public OS9FileInfoForm(string Name, DirectoryEntry Entry)
        {
        }
    }
}
