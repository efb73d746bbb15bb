/*
 * Starts a python3 pyftpdlib process on loopback for one fixed user with write access, rooted in a
 * fresh temporary folder; Dispose stops it and deletes that folder. xUnit creates one fixture for
 * each test class that declares IClassFixture, so that class's tests share the server. NewForm and
 * Site build the window and the ini text the tests run against.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FTPUpload.Tests
{
    //A real FTP server (Debian's pyftpdlib) on a free loopback port, serving a temporary folder
    public class FtpServerFixture : IDisposable
    {
        public readonly string strRoot = Path.Combine(Path.GetTempPath(), "ftpupload-" + Guid.NewGuid().ToString("N"));
        public readonly int iPort;
        private readonly Process server;

        public FtpServerFixture()
        {
            Directory.CreateDirectory(strRoot);
            // Binding port 0 lets the system choose a free port; the listener is stopped at once
            // so the server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + iPort + " -w -u user -P secret -d " + strRoot) { UseShellExecute = false });
            // Tries to connect up to 100 times, 100 ms apart (about 10 seconds), before giving up.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", iPort).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("The FTP server did not start");
        }

        //A window whose Ini configuration file holds the given text, in a new temporary folder
        internal static MainForm NewForm(string strIni)
        {
            string strDir = Path.Combine(Path.GetTempPath(), "ftpupload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            // Each form gets its own folder, so its LastModified writes never touch another test's
            // ini.
            File.WriteAllText(Path.Combine(strDir, "FTPUpload.ini"), strIni);
            return new MainForm(Path.Combine(strDir, "FTPUpload.ini"));
        }

        //The ini text of one site on this server
        public string Site(string strSection, string strPassword, string strDir)
        {
            // Ends with a newline so callers can append more keys, as the download test does with
            // LocalDir and LastModified, or more sections.
            return "[" + strSection + "]\nServerIP=127.0.0.1\nPort=" + iPort + "\nUserID=user\nPassword=" + strPassword + "\nDir=" + strDir + "\n";
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(strRoot, true);
        }
    }
}
