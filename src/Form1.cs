using System.Windows.Forms;

namespace EmuDisk
{
    class Form1 : Form
    {
        [System.STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }

        public static DialogResult InputBox(string Title, string Prompt, int MaxLength, ref string Value)
        {
            return DialogResult.Cancel;
        }
    }
}
