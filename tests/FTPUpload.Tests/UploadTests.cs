/*
 * Tests listing, sorting, uploading and retrying against the shared pyftpdlib server, each on a
 * fresh temporary folder of three files with known sizes. Ticks are set directly on the FileInf
 * and FTP objects, because UploadFiles reads them there and not from the ListView rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FTPNameSpace;
using Xunit;

namespace FTPUpload.Tests
{
    public class UploadTests : IClassFixture<FtpServerFixture>
    {
        private readonly FtpServerFixture server;

        public UploadTests(FtpServerFixture server)
        {
            this.server = server;
        }

        //A local folder with a.txt (30 bytes), sub/b.txt (10 bytes) and sub/c.txt (20 bytes), listed in the window
        private static MainForm Listed(MainForm form)
        {
            string strDir = Path.Combine(Path.GetTempPath(), "ftpupload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strDir, "sub"));
            // Sizes 30, 10 and 20 are all different, so a size sort has only one possible order.
            File.WriteAllText(Path.Combine(strDir, "a.txt"), new string('a', 30));
            File.WriteAllText(Path.Combine(strDir, "sub", "b.txt"), new string('b', 10));
            File.WriteAllText(Path.Combine(strDir, "sub", "c.txt"), new string('c', 20));
            form.ListFiles(strDir);
            return form;
        }

        private static string[] Names(MainForm form)
        {
            return form.lvFiles.Items.Cast<ListViewItem>().Select(item => ((FileInf)item.Tag).Name).ToArray();
        }

        private static void Tick(MainForm form, string strName)
        {
            // Sets only FileInf.Checked; the row's box stays as it is, and UploadFiles does not
            // read it.
            foreach (ListViewItem item in form.lvFiles.Items)
                if (((FileInf)item.Tag).Name == strName)
                    ((FileInf)item.Tag).Checked = true;
        }

        [Fact]
        public void TickedFilesGoToTheirSubfolderOnTheTickedSites()
        {
            MainForm form = Listed(FtpServerFixture.NewForm(server.Site("Ticked", "secret", "/ticked") + server.Site("Unticked", "secret", "/unticked")));
            ((FTP)form.lvSites.Items[0].Tag).Checked = true;
            Tick(form, "b.txt");

            form.UploadFiles();

            Assert.Equal(new string('b', 10), File.ReadAllText(Path.Combine(server.strRoot, "ticked", "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(server.strRoot, "ticked", "a.txt")));
            // The unticked site is never contacted, so its folder is never created.
            Assert.False(Directory.Exists(Path.Combine(server.strRoot, "unticked")));
            Assert.Empty(form.errorList);
        }

        [Fact]
        public void AFailedUploadIsKeptUntilRetryUploadsIt()
        {
            // The wrong password makes every upload fail until it is changed on the same FTP
            // object that the error entry holds.
            MainForm form = Listed(FtpServerFixture.NewForm(server.Site("Retry", "wrong", "/retry")));
            FTP ftp = (FTP)form.lvSites.Items[0].Tag;
            ftp.Checked = true;
            Tick(form, "a.txt");

            form.UploadFiles();
            Assert.Single(form.errorList);
            form.RetryUploads();
            Assert.Single(form.errorList);
            ftp.ftpPassword = "secret";
            form.RetryUploads();

            Assert.Empty(form.errorList);
            Assert.True(File.Exists(Path.Combine(server.strRoot, "retry", "a.txt")));
        }

        [Fact]
        public void ALocalFileGoneSinceTheListIsKeptAsAFailedUpload()
        {
            MainForm form = Listed(FtpServerFixture.NewForm(server.Site("Gone", "secret", "/gone")));
            ((FTP)form.lvSites.Items[0].Tag).Checked = true;
            Tick(form, "a.txt");
            Tick(form, "b.txt");
            FileInf gone = (FileInf)form.lvFiles.Items.Cast<ListViewItem>().First(item => ((FileInf)item.Tag).Name == "a.txt").Tag;
            // Deleting the file after listing makes its upload fail while b.txt still goes up.
            File.Delete(gone.FullName);

            form.UploadFiles();

            Assert.Equal(gone.FullName, Assert.Single(form.errorList).strSource);
            Assert.True(File.Exists(Path.Combine(server.strRoot, "gone", "sub", "b.txt")));
        }

        [Fact]
        public void ListHoldsTheSubfoldersFilesAndAMissingFolderNone()
        {
            MainForm form = Listed(FtpServerFixture.NewForm(""));
            // The test does not rely on listing order, so it sorts the names first.
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Names(form).OrderBy(strName => strName));

            // A missing folder clears the list.
            form.ListFiles(Path.Combine(Path.GetTempPath(), "no-such-folder"));
            Assert.Empty(form.lvFiles.Items);
        }

        [Fact]
        public void SortingBySizeTwiceGivesAscendingThenDescendingWithTheTicks()
        {
            MainForm form = Listed(FtpServerFixture.NewForm(""));
            Tick(form, "c.txt");

            // Sizes 10, 20 and 30 give b, c, a; the second call, with IsDesc flipped, gives a, c,
            // b. c.txt stays ticked at index 1 both times because ShowFiles copies ticks from the
            // FileInf.
            form.SortFiles(2);
            Assert.Equal(new[] { "b.txt", "c.txt", "a.txt" }, Names(form));
            form.SortFiles(2);
            Assert.Equal(new[] { "a.txt", "c.txt", "b.txt" }, Names(form));
            Assert.True(form.lvFiles.Items[1].Checked);
        }
    }
}
