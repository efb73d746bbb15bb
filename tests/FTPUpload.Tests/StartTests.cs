/*
 * Checks how MainForm turns Ini sections into sites, with no server, because building the window
 * contacts no site.
 */
using System.IO;
using FTPNameSpace;
using Xunit;

namespace FTPUpload.Tests
{
    public class StartTests
    {
        [Fact]
        public void EachSectionBecomesASiteWithItsValuesAndTheDefaults()
        {
            // The spaces around = and the lowercase key in [second] check that reading trims
            // values and ignores key case; WaitTime 5000 creates a timer that never starts because
            // the form is not shown.
            MainForm form = FtpServerFixture.NewForm("[First]\nServerIP = 10.0.0.1\nPort=2121\nPassive=0\nWaitTime=5000\n"
                + "LastModified=20250102030405\n\n[second]\nserverip=10.0.0.2\n");

            Assert.Equal(2, form.lvSites.Items.Count);
            FTP first = (FTP)form.lvSites.Items[0].Tag, second = (FTP)form.lvSites.Items[1].Tag;
            Assert.Equal("First", first.ftpSection);
            Assert.Equal("10.0.0.1", first.ftpServerIP);
            Assert.Equal(2121, first.ftpPort);
            Assert.Equal(0, first.ftpPassive);
            Assert.Equal(5000, first.ftpWaitTime);
            Assert.Equal(20250102030405, first.ftpLastModified);
            Assert.Equal("second", second.ftpSection);
            Assert.Equal("10.0.0.2", second.ftpServerIP);
            // [second] sets only its address, so these are the FTP defaults that LoadSites keeps.
            Assert.Equal(21, second.ftpPort);
            Assert.Equal(1, second.ftpPassive);
            Assert.Equal(1, second.ftpDeleted);
            Assert.Equal("C:", second.ftpLocalDir);
            Assert.Equal(0, second.ftpLastModified);
        }

        [Fact]
        public void AMissingIniGivesNoSite()
        {
            // There is no file at this path, so LoadSites returns before adding a row.
            MainForm form = new MainForm(Path.Combine(Path.GetTempPath(), "no-such-folder", "FTPUpload.ini"));

            Assert.Empty(form.lvSites.Items);
        }
    }
}
