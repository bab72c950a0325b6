using System.Windows.Forms;

namespace EmuDisk
{
    class FileHexView : Form
    {
        public bool dataChanged = false;
        public byte[] data;

        public FileHexView(byte[] Data)
        {
            data = Data;
        }
    }
}
