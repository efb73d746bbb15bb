/*
 * Tests CheckSite and FTP.Download against the pyftpdlib server from FtpServerFixture, which one
 * fixture instance provides for every test in the class. Each test instance gets its own local
 * folder for downloads.
 */
using System;
using System.IO;
using FTPNameSpace;
using Xunit;

namespace FTPUpload.Tests
{
    public class DownloadTests : IClassFixture<FtpServerFixture>
    {
        private readonly FtpServerFixture server;
        /// <summary>
        /// A fresh path per instance; xUnit builds a new instance for each test, so tests never
        /// share downloads.
        /// </summary>
        private readonly string strLocal = Path.Combine(Path.GetTempPath(), "ftpupload-" + Guid.NewGuid().ToString("N"), "local");

        public DownloadTests(FtpServerFixture server)
        {
            this.server = server;
        }

        //A file of the given size and time in the site's folder on the server
        private void PutOnServer(string strName, int iSize, int iYear)
        {
            string strPath = Path.Combine(server.strRoot, "check", strName);
            File.WriteAllBytes(strPath, new byte[iSize]);
            // The write time is what the test's LastModified threshold separates.
            File.SetLastWriteTimeUtc(strPath, new DateTime(iYear, 1, 1));
        }

        [Fact]
        public void ACheckDownloadsAndRemovesTheNewFilesAndKeepsTheNewestTime()
        {
            Directory.CreateDirectory(Path.Combine(server.strRoot, "check"));
            PutOnServer("old.dat", 20000, 2000);
            PutOnServer("small.dat", 100, 2020);
            PutOnServer("big.dat", 20000, 2021);
            // The threshold year 2010 sits between old.dat and the other two files.
            MainForm form = FtpServerFixture.NewForm(server.Site("Check", "secret", "/check") + "LocalDir=" + strLocal + "\nLastModified=20100101000000\n");
            FTP ftp = (FTP)form.lvSites.Items[0].Tag;
            // Read before the check, because big.dat is removed from the server during it.
            long bigTime = ftp.GetLastModified("big.dat");

            form.CheckSite(form.lvSites.Items[0]);

            Assert.Equal(20000, new FileInfo(Path.Combine(strLocal, "big.dat")).Length);
            Assert.False(File.Exists(Path.Combine(strLocal, "small.dat")));
            Assert.False(File.Exists(Path.Combine(strLocal, "old.dat")));
            // Deleted defaults to 1, so both downloaded files leave the server and only the
            // skipped old.dat remains.
            Assert.Equal(new[] { Path.Combine(server.strRoot, "check", "old.dat") }, Directory.GetFiles(Path.Combine(server.strRoot, "check")));
            Assert.Equal(2, ftp.CompleteCount);
            Assert.Contains("LastModified=" + bigTime + "\n", File.ReadAllText(Ini.strFilePath));
            Assert.Equal("2", form.lvSites.Items[0].SubItems[1].Text);

            // A second check finds nothing newer than the saved time, so the counts stay the same.
            form.CheckSite(form.lvSites.Items[0]);
            Assert.Equal(2, ftp.CompleteCount);
            Assert.Equal(0, ftp.IncompleteCount);
        }

        [Fact]
        public void DownloadRefusesANameThatLeavesTheFolder()
        {
            // A name containing .. is refused, and nothing named escape appears beside the local
            // folder.
            Assert.False(new FTP().Download(strLocal, "../escape.dat"));
            Assert.Empty(Directory.GetFileSystemEntries(Path.GetDirectoryName(strLocal), "escape*"));
        }
    }
}
