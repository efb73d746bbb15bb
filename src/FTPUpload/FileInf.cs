/*
 * Holds read-only details of one local file (full path, bare name, last-write text, type text and
 * size) for the sorting comparers, and gathers every file path under a folder tree.
 */
using System;
using System.IO;

namespace FTPUpload
{
    //File information

    class FileInf
    {
        #region Initial flag and Variables

        public bool Checked = false;
        private string m_strFullName = "";
        private string m_strFileName = "";
        private string m_strLastWrite = "";
        private string m_strType = "";
        private long m_iSize = 0;

        #endregion

        #region Constructor

        //File information
        public FileInf(string strFullName, long iSize, string strLastWrite, string strType)
        {
            m_strFullName = strFullName;
            m_strFileName = Path.GetFileName(m_strFullName);
            // Kept as text; LastWriteCompare converts it to a DateTime on every comparison, so it
            // must be in a form Convert.ToDateTime accepts.
            m_strLastWrite = strLastWrite;
            m_strType = strType;
            m_iSize = iSize;
        }

        #endregion

        #region Attributes

        public string FullName
        {
            get { return m_strFullName; }
        }

        public string Name
        {
            get { return m_strFileName; }
        }

        public string LastWrite
        {
            get { return m_strLastWrite; }
        }

        public string Type
        {
            get { return m_strType; }
        }

        public long Size
        {
            get { return m_iSize; }
        }
        #endregion

        #region Method: Get all files on the FTP upload directory

        /// <summary>
        /// Appends each file in sDir, then recursively each file in its subfolders, to
        /// strTotalFiles as '\0'-terminated entries and returns that text split on '\0'. Because
        /// every entry ends in '\0', the array always ends with an empty string, and a tree with no
        /// files gives {""}.
        /// </summary>
        public string[] DirSearch(string sDir, ref string strTotalFiles)
        {
            try
            {
                //Store the files of the directory into the array
                string[] files_dr = Directory.GetFiles(sDir);

                // Paths already present in strTotalFiles are skipped, so searching the same folder
                // twice adds nothing.
                for (int i = 0; i < files_dr.Length; i++)
                {
                    string strGetFiles = files_dr[i];

                    //Add files that don't have the same path
                    if (strGetFiles.Length > 0 && !strTotalFiles.Contains(strGetFiles))
                        strTotalFiles = strTotalFiles + strGetFiles + "\0";    //End with 0
                }

                //Get the directories of folder
                string[] dir_dr = Directory.GetDirectories(sDir);

                for (int i = 0; i < dir_dr.Length; i++)
                {
                    //Receive all files which are contained in the desinant directory by recursion 
                    string strPath = dir_dr[i];
                    // The recursive call extends strTotalFiles by ref; its own returned array is
                    // discarded.
                    DirSearch(strPath, ref strTotalFiles);
                }

                return strTotalFiles.Split(new char[1] { '\0' });

            }
            catch (Exception ex)
            {
                // An unreadable folder ends only this level's search: paths added before the error
                // are still returned, and the parent goes on with its remaining subfolders.
                Console.WriteLine(ex.Message);

                return strTotalFiles.Split(new char[1] { '\0' });
            }
        }

        #endregion
    }
}
