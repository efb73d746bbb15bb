using System;
using System.Drawing;
using System.Windows.Forms;
using FTPNameSpace;

namespace FTPUpload
{
    //The window: the FTP sites of the Ini configuration file

    class MainForm : Form
    {
        #region Controls and Variables

        internal Ini ini;                                  //The Ini configuration file of the FTP sites
        internal ListView lvSites;                         //One row for each FTP site (Tag = its FTP)

        #endregion

        #region Constructor

        public MainForm(string strIniPath)
        {
            Text = "FTPUpload";
            ClientSize = new Size(640, 520);

            lvSites = NewListView(8, 120, "Site", "Downloaded", "Failed", "Last check");
            lvSites.ItemChecked += delegate (object sender, ItemCheckedEventArgs e) { ((FTP)e.Item.Tag).Checked = e.Item.Checked; };

            LoadSites(strIniPath);
        }

        //A list with check boxes and the given columns
        private ListView NewListView(int iTop, int iHeight, params string[] columns)
        {
            ListView listView = new ListView();
            listView.Bounds = new Rectangle(8, iTop, 624, iHeight);
            listView.View = View.Details;
            listView.CheckBoxes = true;
            listView.FullRowSelect = true;
            foreach (string column in columns)
                listView.Columns.Add(column, 150);
            Controls.Add(listView);
            return listView;
        }

        #endregion

        #region Method: LoadSites (One FTP for each section of the Ini configuration file)

        private void LoadSites(string strIniPath)
        {
            string[] sections;

            ini = new Ini(strIniPath);
            if (ini.GetAllSectionNames(out sections) != 0)
            {
                Console.WriteLine(DateTime.Now.ToString("hh:mm:ss") + "\tNo FTP site in " + strIniPath);
                return;
            }

            foreach (string ftpSection in sections)
            {
                FTP ftp = new FTP();
                ftp.ftpSection = ftpSection;
                ftp.ftpServerIP = ini.Read(ftpSection, "ServerIP", ftp.ftpServerIP);
                ftp.ftpUserID = ini.Read(ftpSection, "UserID", ftp.ftpUserID);
                ftp.ftpPassword = ini.Read(ftpSection, "Password", ftp.ftpPassword);
                ftp.ftpDir = ini.Read(ftpSection, "Dir", ftp.ftpDir);
                ftp.ftpLocalDir = ini.Read(ftpSection, "LocalDir", ftp.ftpLocalDir);
                ftp.ftpPort = ini.ReadInt(ftpSection, "Port", ftp.ftpPort);
                ftp.ftpPassive = ini.ReadInt(ftpSection, "Passive", ftp.ftpPassive);
                ftp.ftpDeleted = ini.ReadInt(ftpSection, "Deleted", ftp.ftpDeleted);
                ftp.ftpWaitTime = ini.ReadInt(ftpSection, "WaitTime", ftp.ftpWaitTime);
                ftp.ftpLastModified = Convert.ToInt64(ini.Read(ftpSection, "LastModified", ftp.ftpLastModified.ToString()));

                ListViewItem item = new ListViewItem(new string[4]);
                item.Tag = ftp;
                ShowSite(item);
                lvSites.Items.Add(item);
            }
        }

        //Show the figures of the site's FTP on its row
        private void ShowSite(ListViewItem item)
        {
            FTP ftp = (FTP)item.Tag;
            item.SubItems[0].Text = ftp.ftpSection;
            item.SubItems[1].Text = ftp.CompleteCount.ToString();
            item.SubItems[2].Text = ftp.IncompleteCount.ToString();
            item.SubItems[3].Text = ftp.ftpLastAction.ToString();
        }

        #endregion
    }
}
