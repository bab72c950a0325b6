using System.Windows.Forms;

namespace EmuDisk
{
    class FileViewer : Form
    {
        public bool dataChanged = false;
        public byte[] data;

        public FileViewer(byte[] Data, bool Tokenized)
        {
            data = Data;
        }
    }
}
