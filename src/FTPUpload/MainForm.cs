/*
 * Builds a Windows Forms window that works with the FTP sites read from an Ini file in two ways:
 * it polls each site on a timer to download files newer than the site's stored LastModified, and
 * it uploads ticked local files to ticked sites. Each site's FTP object and each file's FileInf
 * sit in the Tag of their ListView row. The check-box events copy ticks into those objects, so the
 * upload and sort code reads ticks from the objects, not from the rows. ListFiles must run before
 * UploadFiles, because it sets the folder prefix used to build remote subfolders. Failed uploads
 * collect in errorList until RetryUploads gets them through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FTPNameSpace;

namespace FTPUpload
{
    //The window: the FTP sites of the Ini configuration file, and the files of the local folder to upload

    class MainForm : Form
    {
        #region Controls and Variables

        /// <summary>
        /// Kept after LoadSites so that CheckSite can write a new LastModified back into the same
        /// file.
        /// </summary>
        private Ini ini;                                   //The Ini configuration file of the FTP sites
        internal ListView lvSites;                         //One row for each FTP site (Tag = its FTP)
        internal ListView lvFiles;                         //One row for each file of the listed folder (Tag = its FileInf)
        /// <summary>
        /// Each entry holds the live FTP object, the target folder and the local path, so a retry
        /// uses the site's current settings, such as a corrected password.
        /// </summary>
        internal List<StructError> errorList = new List<StructError>();   //The failed uploads, for Retry
        /// <summary>
        /// A full path with no trailing separator; UploadFiles cuts this prefix off each file's
        /// folder to get the remote subfolder.
        /// </summary>
        private string strListDir = "";                    //The listed folder
        private TextBox txtFolder = new TextBox();
        private Button btnRetry;

        #endregion

        #region Constructor

        public MainForm(string strIniPath)
        {
            Text = "FTPUpload";
            ClientSize = new Size(640, 520);

            lvSites = NewListView(8, 120, "Site", "Downloaded", "Failed", "Last check");
            // Copies the tick into the FTP object, which UploadFiles reads; setting FTP.Checked in
            // code, as the tests do, does not tick the box.
            lvSites.ItemChecked += delegate (object sender, ItemCheckedEventArgs e) { ((FTP)e.Item.Tag).Checked = e.Item.Checked; };

            txtFolder.Bounds = new Rectangle(8, 137, 528, 20);
            Controls.Add(txtFolder);
            NewButton("List", 544, 136).Click += delegate { ListFiles(txtFolder.Text); };

            lvFiles = NewListView(164, 316, "Name", "Last write", "Size", "Type");
            lvFiles.ItemChecked += delegate (object sender, ItemCheckedEventArgs e) { ((FileInf)e.Item.Tag).Checked = e.Item.Checked; };
            // The clicked column's index picks the comparer in SortFiles.
            lvFiles.ColumnClick += delegate (object sender, ColumnClickEventArgs e) { SortFiles(e.Column); };

            NewButton("Upload", 8, 488).Click += delegate { UploadFiles(); };
            btnRetry = NewButton("Retry (0)", 104, 488);
            btnRetry.Click += delegate { RetryUploads(); };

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

        //A button with the given text
        private Button NewButton(string strText, int iLeft, int iTop)
        {
            Button button = new Button();
            button.Bounds = new Rectangle(iLeft, iTop, 88, 24);
            button.Text = strText;
            Controls.Add(button);
            return button;
        }

        #endregion

        #region Method: LoadSites (One FTP for each section of the Ini configuration file)

        private void LoadSites(string strIniPath)
        {
            string[] sections;

            ini = new Ini(strIniPath);
            // A nonzero result means no sections could be read, and the window starts with no
            // sites.
            if (ini.GetAllSectionNames(out sections) != 0)
            {
                Console.WriteLine(DateTime.Now.ToString("hh:mm:ss") + "\tNo FTP site in " + strIniPath);
                return;
            }

            foreach (string ftpSection in sections)
            {
                FTP ftp = new FTP();
                ftp.ftpSection = ftpSection;
                // Each key is read with the FTP's current field as the default, so a missing key
                // keeps that field's initial value; the tests expect port 21, Passive 1, Deleted 1
                // and LastModified 0.
                ftp.ftpServerIP = ini.Read(ftpSection, "ServerIP", ftp.ftpServerIP);
                ftp.ftpUserID = ini.Read(ftpSection, "UserID", ftp.ftpUserID);
                ftp.ftpPassword = ini.Read(ftpSection, "Password", ftp.ftpPassword);
                ftp.ftpDir = ini.Read(ftpSection, "Dir", ftp.ftpDir);
                ftp.ftpLocalDir = ini.Read(ftpSection, "LocalDir", ftp.ftpLocalDir);
                ftp.ftpPort = ini.ReadInt(ftpSection, "Port", ftp.ftpPort);
                ftp.ftpPassive = ini.ReadInt(ftpSection, "Passive", ftp.ftpPassive);
                ftp.ftpDeleted = ini.ReadInt(ftpSection, "Deleted", ftp.ftpDeleted);
                ftp.ftpWaitTime = ini.ReadInt(ftpSection, "WaitTime", ftp.ftpWaitTime);
                // Read as text and converted to long because a 14-digit yyyyMMddHHmmss value does
                // not fit in a 32-bit int; Convert.ToInt64 throws on text that is not a number.
                ftp.ftpLastModified = Convert.ToInt64(ini.Read(ftpSection, "LastModified", ftp.ftpLastModified.ToString()));

                // Four empty subitems, so ShowSite can set SubItems[0] to [3] without adding any.
                ListViewItem item = new ListViewItem(new string[4]);
                item.Tag = ftp;
                ShowSite(item);
                lvSites.Items.Add(item);

                //Check the site for new files every WaitTime ms, from the time the window loads
                if (ftp.ftpWaitTime > 0)
                {
                    // This is the Windows Forms timer, so CheckSite runs on the UI thread and the
                    // window waits while a check downloads.
                    Timer timer = new Timer();
                    timer.Interval = ftp.ftpWaitTime;
                    timer.Tick += delegate { CheckSite(item); };
                    // Started from Load, so no check runs until the window is shown; a form that
                    // is built but never shown, as in the tests, never polls.
                    Load += delegate { timer.Start(); };
                }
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

        #region Method: CheckSite (Download the new files of the site)

        //Download the files newer than the site's LastModified, oldest first
        internal void CheckSite(ListViewItem item)
        {
            FTP ftp = (FTP)item.Tag;

            // A null list skips all downloads, but the last-action time below is still updated.
            ftp.DLFileList = ftp.GetFileList();
            if (ftp.DLFileList != null)
            {
                SortFTPList[] sortList = new SortFTPList[ftp.DLFileList.Length];
                for (int i = 0; i < sortList.Length; i++)
                {
                    sortList[i] = new SortFTPList();
                    sortList[i].FileName = ftp.DLFileList[i];
                    sortList[i].LastModified = ftp.GetLastModified(ftp.DLFileList[i]);
                }
                // The order comes from SortFTPList's own comparison.
                Array.Sort(sortList);

                foreach (SortFTPList sortFTP in sortList)
                {
                    // Only strictly newer files pass. With LastModified 20100101000000, a file
                    // from the year 2000 is skipped and left on the server, while files from 2020
                    // and 2021 are downloaded.
                    if (sortFTP.LastModified <= ftp.ftpLastModified)
                        continue;

                    if (ftp.Download(ftp.ftpLocalDir, sortFTP.FileName))
                    {
                        ftp.CompleteCount++;
                        // With Deleted=1 the server copy is removed only after a successful
                        // download; a failed download keeps it and counts as failed.
                        if (ftp.ftpDeleted == 1)
                            ftp.Remove(sortFTP.FileName);
                    }
                    else
                        ftp.IncompleteCount++;
                }
            }

            // m_LastTime is not set here; only a value later than the stored threshold is taken,
            // so the threshold never moves back. Saving it to the Ini stops later checks, even
            // after a restart, from fetching the same files again.
            if (ftp.m_LastTime > ftp.ftpLastModified)
            {
                ftp.ftpLastModified = ftp.m_LastTime;
                ini.Write(ftp.ftpSection, "LastModified", ftp.ftpLastModified.ToString());
            }
            // Local time packed as a 14-digit number from year to second, with a 24-hour hour.
            ftp.ftpLastAction = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss"));
            ShowSite(item);
        }

        #endregion

        #region Method: ListFiles & SortFiles (The files of the local folder)

        //Put every file under the folder, subfolders included, into the files list
        internal void ListFiles(string strDir)
        {
            string strTotalFiles = "";
            // The FileInf built here serves only to call DirSearch, which walks the folder and its
            // subfolders.
            string[] files = new FileInf("", 0, "", "").DirSearch(strDir, ref strTotalFiles);
            // If DirSearch returns no entries, the loop bound below is -1, nothing is added and
            // the list shows empty.
            List<FileInf> fileInfs = new List<FileInf>();

            //The last entry is empty
            for (int i = 0; i < files.Length - 1; i++)
            {
                FileInfo fileInfo = new FileInfo(files[i]);
                // Size and time are captured now; ShowFiles shows these stored values until the
                // folder is listed again.
                fileInfs.Add(new FileInf(fileInfo.FullName, fileInfo.Length, fileInfo.LastWriteTime.ToString(), fileInfo.Extension));
            }
            // GetFullPath resolves relative text against the current directory to match
            // FileInfo.FullName. Trimming turns an entry like /data/ into /data, so subfolder
            // suffixes keep their leading separator.
            strListDir = Path.GetFullPath(strDir).TrimEnd(Path.DirectorySeparatorChar);
            ShowFiles(fileInfs.ToArray());
        }

        //Sort the files by the column, then flip that column's order for the next click
        internal void SortFiles(int iColumn)
        {
            // The index order matches the columns Name, Last write, Size, Type.
            IComparer[] comparers = { new FileNameCompare(), new LastWriteCompare(), new SizeCompare(), new TypeCompare() };
            FileInf[] fileInfs = new FileInf[lvFiles.Items.Count];
            for (int i = 0; i < fileInfs.Length; i++)
                fileInfs[i] = (FileInf)lvFiles.Items[i].Tag;

            // The sort uses the comparer's current IsDesc, and the flip comes afterwards, so it
            // takes effect on the next click. IsDesc is static, so the direction is shared by
            // every window.
            Array.Sort(fileInfs, comparers[iColumn]);
            switch (iColumn)
            {
                case 0: FileNameCompare.IsDesc = !FileNameCompare.IsDesc; break;
                case 1: LastWriteCompare.IsDesc = !LastWriteCompare.IsDesc; break;
                case 2: SizeCompare.IsDesc = !SizeCompare.IsDesc; break;
                case 3: TypeCompare.IsDesc = !TypeCompare.IsDesc; break;
            }
            ShowFiles(fileInfs);
        }

        //Show the files with their ticks
        private void ShowFiles(FileInf[] fileInfs)
        {
            lvFiles.Items.Clear();
            foreach (FileInf fileInf in fileInfs)
            {
                ListViewItem item = new ListViewItem(new string[] { fileInf.Name, fileInf.LastWrite, fileInf.Size.ToString(), fileInf.Type });
                item.Tag = fileInf;
                // Ticks come from the FileInf, so they survive sorting.
                item.Checked = fileInf.Checked;
                lvFiles.Items.Add(item);
            }
        }

        #endregion

        #region Method: UploadFiles & RetryUploads

        //Upload every ticked file to every ticked site, into the site's Dir plus the file's folder under the listed folder
        internal void UploadFiles()
        {
            foreach (ListViewItem fileItem in lvFiles.Items)
            {
                FileInf fileInf = (FileInf)fileItem.Tag;
                if (!fileInf.Checked)
                    continue;

                // For example, listed folder C:\data and file C:\data\sub\b.txt give folder
                // C:\data\sub, which is cut to \sub and becomes /sub; with Dir /ticked the target
                // is /ticked/sub. A file directly in the listed folder gives an empty suffix.
                string strSubDir = Path.GetDirectoryName(fileInf.FullName).Substring(strListDir.Length).Replace('\\', '/');
                foreach (ListViewItem siteItem in lvSites.Items)
                {
                    FTP ftp = (FTP)siteItem.Tag;
                    // Left unassigned and filled field by field; C# allows Add only because every
                    // field is set first.
                    StructError structError;
                    structError.ftpServer = ftp;
                    structError.strDir = ftp.ftpDir + strSubDir;
                    structError.strSource = fileInf.FullName;
                    // Short-circuit: an unticked site is never contacted and records no failure.
                    // One file can add one entry for each failing site.
                    if (ftp.Checked && !ftp.Upload(structError.strDir, structError.strSource))
                        errorList.Add(structError);
                }
            }
            ShowRetry();
        }

        //Upload each failed upload again; those that fail again stay
        internal void RetryUploads()
        {
            // RemoveAll tries each entry once, in order, and drops those whose upload returns
            // true; the rest stay for the next retry.
            errorList.RemoveAll(structError => structError.ftpServer.Upload(structError.strDir, structError.strSource));
            ShowRetry();
        }

        private void ShowRetry()
        {
            // For example, two failures show Retry (2).
            btnRetry.Text = "Retry (" + errorList.Count + ")";
        }

        #endregion
    }
}
