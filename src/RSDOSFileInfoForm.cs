using System.Windows.Forms;

namespace EmuDisk
{
    class RSDOSFileInfoForm : Form
    {
        public byte FileType;
        public byte ASCIIFlag;

        public RSDOSFileInfoForm(string Name, int Size, byte FileType, byte ASCIIFlag)
        {
        }
    }
}
