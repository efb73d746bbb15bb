/*
 * Bundles an FTP object with two strings, strDir and strSource, as one value.
 */
using System.Windows.Forms;
using FTPNameSpace;

namespace FTPUpload
{
    struct StructError
    {
        public FTP ftpServer;
        public string strDir;
        public string strSource;
    }
}
