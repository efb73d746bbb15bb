/*
 * Wraps one FTP server's connection settings and runs listing, download, timestamp lookup,
 * directory creation, upload and delete requests through FtpWebRequest. Each public method builds
 * its own URI from ftpServerIP, a ":port" suffix when ftpPort is not 21, and either ftpDir or a
 * directory the caller passes in. It then applies the shared credentials, binary mode and passive
 * flag, so the public fields must be filled in before any call. Download calls GetLastModified
 * after a transfer to raise m_LastTime, and Upload calls CreateDir before sending. Errors are
 * written to the console with an hh:mm:ss stamp and turned into a false, null or 0 result rather
 * than thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Text;

namespace FTPNameSpace
{
    /// <summary>
    /// All settings are public mutable fields read when each request is built, so changing one
    /// affects the next call of any method; ftpSection is used only as a label in console messages.
    /// </summary>
    class FTP
    {
        public string[] DLFileList = null;    //The array of ftp download file list
        public string ftpLocalDir = "C:";      //The ftp local directory for storing the download files

        public string ftpSection = "";       //The section name of the each ftp site on the Ini configuration file
        public string ftpServerIP = "";      //IP address of FTP server
        public string ftpUserID = "";        //User name of FTP server      
        public string ftpPassword = "";      //Password of FTP server
        public string ftpDir = "";           //Directory of FTP server
        public long ftpLastModified = 0;    //The last date for downloading the accpeted file from FTP server
        /// <summary>
        /// Highest modification stamp seen so far by Download, in the yyyyMMddHHmmss numeric form
        /// that GetLastModified returns; Download only replaces it with a larger value, so it never
        /// decreases here.
        /// </summary>
        public long m_LastTime = 0;

        public long ftpLastAction = 0;       //The last date of ftp server
        public int ftpWaitTime = 0;          //The waiting time of checking new files on the FTP server (mSec)
        /// <summary>
        /// Port 21 leaves the port out of every URI; any other value is inserted as ":port" right
        /// after the server address.
        /// </summary>
        public int ftpPort = 21;             //The port of FTP server
        /// <summary>
        /// Every method tests only for 0, so any nonzero value turns passive mode on, not just 1.
        /// </summary>
        public int ftpPassive = 1;           //Use Passive mode of FTP(0:off 1:on)       
        public int ftpDeleted = 1;           //Delete files on the FTP server (0:off 1:on)
        public int CompleteCount = 0;        //Count FTP download completed
        public int IncompleteCount = 0;      //Count FTP download incompleted
        public bool Checked = false;

        #region Method: GetLastModified (get the modified time of FTP download file)

        /// <summary>
        /// Asks the server for the modification time of ftpDir/strFileName and packs it into a
        /// number whose digits run from year down to second, so a later time always gives a larger
        /// number. Any failure is logged and 0 is returned, which is never larger than a stored
        /// stamp and so leaves Download's m_LastTime unchanged.
        /// </summary>
        public long GetLastModified(string strFileName)
        {
            //Create log message
            StringBuilder logMessage = new StringBuilder();

            FtpWebRequest ftpWebRequest;

            // Stays 0 when the request throws, which makes 0 the error result.
            long lastModified = 0;

            // Connect
            try
            {
                // ftpDir is appended directly after the host, so it must be empty or start with
                // '/' for the host and the path to come out separated.
                if (ftpPort == 21)
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir + "/" + strFileName));
                else
                {
                    string PortNumber = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + PortNumber + ftpDir + "/" + strFileName));
                }
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);    //User name and Password
                ftpWebRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;               //Modified time
                if (ftpPassive == 0)
                    ftpWebRequest.UsePassive = false;
                else
                    ftpWebRequest.UsePassive = true;

                // The timestamp is taken from the response's LastModified property, not read from
                // the stream body.
                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();      //Access the ftp server

                // HH is the 24-hour hour, so an afternoon time yields a larger number than a
                // morning time on the same day; the 14 digits always fit in a long.
                lastModified = Convert.ToInt64(response.LastModified.ToString("yyyyMMddHHmmss"));        //Get modified time as a number

                responseStream.Close();
                response.Close();

                return lastModified;
            }
            catch (Exception ex)
            {
                // hh in log lines is a 12-hour clock with no AM/PM marker.
                logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\tFTP: {0} ErrorMessage: {1}", ftpSection, ex.Message);
                Console.WriteLine(logMessage);               //Write the log message

                return lastModified;
            }
        }

        #endregion

        #region Method: GetFileList (Get FTP file list)
        /// <summary>
        /// Returns the names in ftpDir from a ListDirectory request, one array entry per reply
        /// line, or null when the reply is empty or the request fails, so callers must check for
        /// null before looping.
        /// </summary>
        public string[] GetFileList()
        {
            string[] fileList = null;

            StringBuilder logMessage = new StringBuilder();  //Create log message output

            StringBuilder result = new StringBuilder();      //Get file list

            FtpWebRequest ftpWebRequest;                      //Request FTP download

            try
            {
                logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\tGet File List From FTP: {0}", ftpSection); // Console message output

                Console.WriteLine(logMessage);

                // Unlike the single-file methods, this URI ends at ftpDir itself with no trailing
                // "/" and file name.
                if (ftpPort == 21)
                {
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir));
                }
                else
                {
                    string PortNumber = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + PortNumber + ftpDir));
                }
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);   //Login username & password
                ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectory;                   //File list

                if (ftpPassive == 0)
                    ftpWebRequest.UsePassive = false;
                else
                    ftpWebRequest.UsePassive = true;

                WebResponse response = ftpWebRequest.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());     //Access the server

                // ReadLine strips each line ending; the lines are joined with '\n' here and split
                // apart again below.
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);                    //Add anothor line
                    result.Append("\n");                    //Seperate each line

                    line = reader.ReadLine();
                }

                // Only a nonempty reply yields an array, so an empty directory gives null rather
                // than an empty array. Removing the final '\n' first keeps Split from adding an
                // empty last name, e.g. "a\nb\n" becomes "a\nb" and then {"a","b"}.
                if (result.Length > 0)
                {
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);        //Delete the last '\n'                                                           
                    fileList = result.ToString().Split(new char[1] { '\n' });     //Seperate with '\n' and output the string array
                }
                reader.Close();
                response.Close();

                return fileList;
            }
            catch (Exception ex)
            {
                logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\t{0}", ex.Message);
                Console.WriteLine(logMessage);                            //Write the log message     

                fileList = null;
                return fileList;
            }
        }

        #endregion

        #region Method: Download (Download files from FTP server)

        /// <summary>
        /// Copies ftpDir/strFileName from the server into strFilePath, creating that folder if
        /// needed, and returns true when the transfer completes. After the copy, a local file under
        /// 10 KB is deleted but true is still returned, and m_LastTime is raised to the file's
        /// server timestamp. On failure the partly written local file is deleted and false is
        /// returned.
        /// </summary>
        public bool Download(string strFilePath, string strFileName)
        {
            if (Directory.Exists(strFilePath))
            {
                ;
            }
            else
            {
                // Directory.CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(strFilePath);  //Create desinstance folder                             
            }

            // Joins folder and name with exactly one separator either way, e.g. "C:\in\" + "a.txt"
            // and "C:\in" + "a.txt" both give C:\in\a.txt.
            string localPath = strFilePath.EndsWith("\\") ? strFilePath + strFileName : strFilePath + Path.DirectorySeparatorChar + strFileName;
            // A name holding ".." segments or a rooted path resolves outside strFilePath; such a
            // name is refused before any local file is created or any request is sent.
            if (!IsInsideFolder(strFilePath, localPath))
            {
                StringBuilder nameMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                nameMessage.AppendFormat("\tFTP: {0} ErrorMessage: Invalid file name: {1}", ftpSection, strFileName);
                Console.WriteLine(nameMessage);

                return false;
            }

            // Declared outside the try so the catch block can close it before deleting the file.
            // FileMode.Create truncates an existing local file of the same name before the server
            // is even contacted.
            FileStream outputStream = null;
            try
            {
                //Create Desination File Name 
                if (strFilePath.EndsWith("\\"))
                    outputStream = new FileStream(strFilePath + strFileName, FileMode.Create);
                else
                    outputStream = new FileStream(strFilePath + Path.DirectorySeparatorChar + strFileName, FileMode.Create);

                // Same URI shape as GetLastModified and Remove, so all three address the same
                // remote file.
                FtpWebRequest ftpWebRequest;
                if (ftpPort == 21)
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir + "/" + strFileName));
                else
                {
                    string PortNumber = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + PortNumber + ftpDir + "/" + strFileName));
                }
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);       //Username & password        
                ftpWebRequest.Method = WebRequestMethods.Ftp.DownloadFile;                       //FTP Download file
                if (ftpPassive == 0)
                    ftpWebRequest.UsePassive = false;
                else
                    ftpWebRequest.UsePassive = true;

                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();
                Stream ftpStream = response.GetResponseStream();

                // Copies in 2048-byte chunks until Read returns 0 at end of stream; each write
                // uses readCount because a read can return fewer bytes than the buffer holds.
                int bufferSize = 2048;
                byte[] buffer = new byte[bufferSize];
                int readCount;

                readCount = ftpStream.Read(buffer, 0, bufferSize);

                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }

                // The local file is closed before the size check below so its length on disk is
                // final.
                ftpStream.Close();
                outputStream.Close();
                response.Close();
                // The {0} placeholder is filled by this WriteLine format overload with the
                // server's status text.
                Console.WriteLine(DateTime.Now.ToString("hh:mm:ss") + "\tFTP:" + ftpSection + " Download status: {0}", response.StatusDescription);     //Send message

                //Check if the file is too small to be kept
                try
                {
                    // A file shorter than 10,240 bytes is deleted here, yet the method still goes
                    // on to return true; a failure in this check is only logged.
                    FileInfo fileInfo = new FileInfo(strFilePath + Path.DirectorySeparatorChar + strFileName);
                    if (fileInfo.Length < (1024 * 10))      //Files smaller than 10k are discarded
                        fileInfo.Delete();
                }
                catch (Exception ex)
                {
                    StringBuilder logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                    logMessage.AppendFormat("\tFTP: {0} ErrorMessage: {1}", ftpSection, ex.Message);
                    Console.WriteLine(logMessage);
                }

                // Asks the server again for this file's timestamp and keeps the larger of it and
                // m_LastTime; this runs even when the file was just deleted locally for being
                // small.
                long newTime = GetLastModified(strFileName);
                if (newTime > m_LastTime)
                    m_LastTime = newTime;
                return true;
            }
            catch (Exception ex)
            {
                StringBuilder logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\tFTP: {0} ErrorMessage: {1}", ftpSection, ex.Message);
                Console.WriteLine(logMessage);

                // outputStream is still null when the FileStream constructor itself threw;
                // otherwise it is closed so the file can be deleted.
                if (outputStream != null)
                    outputStream.Close();
                // Removes whatever was written, using the same one-separator path rule as the open
                // above.
                if (strFilePath.EndsWith("\\"))
                    File.Delete(strFilePath + strFileName);
                else
                    File.Delete(strFilePath + Path.DirectorySeparatorChar + strFileName);

                return false;
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks, ignoring case, that path lies under
        /// folder. The base gets exactly one trailing separator first, so a base of C:\in becomes
        /// "C:\in\" and C:\inbox\a.txt does not match it.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Method: CreateDir (Create new directories)

        /// <summary>
        /// Creates strDir and each parent on the server from the top down: for "/a/b/c" it recurses
        /// to "/a/b", which recurses to "/a", and the directories are then made in the order /a,
        /// /a/b, /a/b/c. strDir is appended to the host directly, not to ftpDir, so it must be a
        /// full path starting with '/'. Parent results are ignored and the return value reflects
        /// only strDir itself.
        /// </summary>
        public bool CreateDir(string strDir)
        {
            FtpWebRequest ftpWebRequest;

            var folderName = strDir;

            var pos = folderName.LastIndexOf("/");

            // pos > 0 stops at both a missing '/' (-1) and a leading one (0), which ends the
            // recursion.
            if (pos > 0)
            {
                folderName = folderName.Substring(0, pos);

                CreateDir(folderName);
            }

            try
            {
                if (ftpPort == 21)
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strDir));
                else
                {
                    string PortNumber = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + PortNumber + strDir));
                }
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);       //Username & Password
                ftpWebRequest.Method = WebRequestMethods.Ftp.MakeDirectory;                      //Create new directory
                ftpWebRequest.UseBinary = true;

                if (ftpPassive == 0)
                    ftpWebRequest.UsePassive = false;
                else
                    ftpWebRequest.UsePassive = true;

                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();          //Access to Server to create directories
                response.Close();

                return true;

            }
            catch (Exception ex)
            {
                // Any failure, including MakeDirectory on a directory that already exists, is only
                // printed, without the time stamp or section used elsewhere.
                Console.WriteLine(ex.Message);

                return false;
            }
        }

        #endregion

        #region Method:   Upload (Upload)

        /// <summary>
        /// Sends the local file to server directory dir under its bare file name, creating dir
        /// first. dir is a full server path as in CreateDir, not relative to ftpDir. Returns true
        /// once every byte has been written to the request stream, false with a logged message on
        /// any exception.
        /// </summary>
        public bool Upload(string dir, string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            FtpWebRequest ftpWebRequest;
            FileStream fileStream = null;
            // Runs before the try and its result is ignored, so a directory that already exists
            // does not stop the upload.
            CreateDir(dir);                                              //Create the directory in case it doesn't exist

            try
            {
                fileStream = fileInfo.OpenRead();                        //Open local file
                if (ftpPort == 21)
                {
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + dir + "/" + fileInfo.Name));
                }
                else
                {
                    string PortNumber = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + PortNumber + dir + "/" + fileInfo.Name));
                }
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);       //Username & password  
                // KeepAlive false closes the control connection when this request ends.
                ftpWebRequest.KeepAlive = false;
                ftpWebRequest.Method = WebRequestMethods.Ftp.UploadFile;                         //FTP upload
                ftpWebRequest.UseBinary = true;
                // The size is set before GetRequestStream so the request is sent with its length
                // known.
                ftpWebRequest.ContentLength = fileInfo.Length;

                if (ftpPassive == 0)
                    ftpWebRequest.UsePassive = false;
                else
                    ftpWebRequest.UsePassive = true;

                int bufferSize = 2048;
                byte[] buffer = new byte[bufferSize];
                int readCount;
                // Data written to this stream goes to the server as the upload body.
                Stream uploadStream = ftpWebRequest.GetRequestStream();               //Access FTP server                       
                readCount = fileStream.Read(buffer, 0, bufferSize);

                // Read returns 0 only at end of file, which ends the loop.
                while (readCount != 0)
                {
                    uploadStream.Write(buffer, 0, readCount);
                    readCount = fileStream.Read(buffer, 0, bufferSize);
                }

                uploadStream.Close();
                fileStream.Close();

                return true;
            }
            catch (Exception ex)
            {
                if (fileStream != null)
                    fileStream.Close();

                StringBuilder logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\tFTP: {0} ErrorMessage: {1}", ftpSection, ex.Message);
                Console.WriteLine(logMessage);

                return false;
            }
        }


        #endregion

        #region Method: Remove (Delete files on FTP)

        /// <summary>
        /// Deletes ftpDir/strFileName on the server, the same path Download reads from, and logs
        /// the server's status text. Any failure, such as the file not existing, is logged and
        /// returns false.
        /// </summary>
        public bool Remove(string strFileName)
        {
            try
            {
                FtpWebRequest ftpWebRequest;
                if (ftpPort == 21)
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir + "/" + strFileName));
                else
                {
                    string PortNumber = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + PortNumber + ftpDir + "/" + strFileName));
                }
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);       //Username & Password 
                ftpWebRequest.Method = WebRequestMethods.Ftp.DeleteFile;                         //Delete file

                if (ftpPassive == 0)
                    ftpWebRequest.UsePassive = false;
                else
                    ftpWebRequest.UsePassive = true;

                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();

                StringBuilder logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\tFTP: {0} Delete status: {1}", ftpSection, response.StatusDescription);
                Console.WriteLine(logMessage);

                response.Close();

                return true;
            }
            catch (Exception ex)
            {
                StringBuilder logMessage = new StringBuilder(DateTime.Now.ToString("hh:mm:ss"));
                logMessage.AppendFormat("\tFTP: {0} ErrorMessage: {1}", ftpSection, ex.Message);
                Console.WriteLine(logMessage);

                return false;
            }
        }

        #endregion
    }
}
