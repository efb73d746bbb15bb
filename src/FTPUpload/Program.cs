using System;
using System.IO;
using System.Windows.Forms;

namespace FTPUpload
{
    static class Program
    {
        //Start the window with the Ini configuration file beside the program
        [STAThread]
        static void Main()
        {
            // The ini file is looked for beside the program, not in the working folder.
            Application.Run(new MainForm(Path.Combine(Application.StartupPath, "FTPUpload.ini")));
        }
    }
}
