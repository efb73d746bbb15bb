using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;

namespace FTPNameSpace
{
    /// <summary>
    /// Wraps the kernel32 profile functions. strFilePath is static, so the most recently
    /// constructed Ini sets the file used by every instance.
    /// </summary>
    class Ini
    {

        public static string strFilePath = "";   //The path of configuration Ini profile

        #region Declare Windows API functions

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileInt(
            string lpApplicationName,         //point to section name
            string lpKeyName,               //point to key name
            int nDefault,                   //if file is not found, nDefault is the return value
            string lpFileName                //point to the file name of configuration file
        );

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern long WritePrivateProfileString(
            string section,                  //Section name
            string key,                   //Certain parameter
            string val,                    //the value of parameter    
            string filePath                //Ini file path
);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileString(
            string section,                  //Section name
            string key,                   //section name
            string def,                    //if section name is not correct, def is the return value
            StringBuilder retVal,          //Store the value of the section name
            int size,                    //The lenth of retVal
            string filePath                //File path
);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileSectionNames(
            IntPtr lpszReturnBuffer,    //point to the buffer which is to receive all section names
            int nSize,                  //The size of the buffer pointed to by lpszReturnBuffer
            string filePath             //The name of the initialization file. if this parameter is null, the function searches the Win.ini file
);

        #endregion

        #region Constructor: Ini(string INIPath)

        /// <summary>
        /// Read INI configuration file.
        /// </summary>
        /// <param name="strPath">File path.</param>
        public Ini(string strPath)
        {
            //Determine whether strPath starts with ".\"
            if (strPath.StartsWith(".\\"))
            {
                // Only the "." is removed, keeping the "\": ".\cfg.ini" becomes the current
                // directory + "\cfg.ini".
                strPath = strPath.Substring(1);
                strFilePath = Environment.CurrentDirectory + strPath;
            }
            else
                strFilePath = strPath;
        }

        #endregion

        #region Method: Read & Write

        /// <summary>
        /// Write data to the INI file which is specific section.
        /// </summary>
        /// <param name="Section">Section name.</param>
        /// <param name="Key">Key name.</param>
        /// <param name="Value">Value.</param>
        public void Write(string Section, string Key, string Value)
        {
            // Section=Name of config file section you want to set Key.  Key=Name of key inside that config file section. Value=Value to be written to the Key.
            WritePrivateProfileString(Section, Key, Value, strFilePath);
        }

        /// <summary>
        /// Read all sections names from the Ini file
        /// </summary>
        /// <param name="sections">Section names array.</param>
        /// <returns>0 on success, -1 if no section was found.</returns>
        public int GetAllSectionNames(out string[] sections)
        {
            sections = null;

            //Returned the number of internal string (Example: If containing two string , nLength equal 11 because of '\0')
            int MAX_BUFFER = 32767;     //Define buffer size

            // The buffer is 32767 bytes of unmanaged memory, freed on both branches below.
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(MAX_BUFFER);    //Allocate memory
            // The buffer holds the names, each ending with '\0', plus one final '\0'. nLength
            // counts the characters without that final one, so "ab\0cd\0" gives 6.
            int nLength = GetPrivateProfileSectionNames(pReturnedString, MAX_BUFFER, strFilePath);
            if (nLength == 0)
            {
                //The file is not existed, or the file has not any section
                Marshal.FreeCoTaskMem(pReturnedString);      //Release memory
                sections = null;
                return -1;
            }
            else
            {
                // Continuing the example, removing the last '\0' gives "ab\0cd", which splits into
                // {"ab","cd"} with no empty entry.
                string items = Marshal.PtrToStringAnsi(pReturnedString, nLength);
                Marshal.FreeCoTaskMem(pReturnedString);      //Release memory
                //Convert string into array
                string strValid = items.Substring(0, items.Length - 1);
                sections = strValid.Split(new char[1] {'\0'});
                return 0;
            }
        }
        /// <summary>
        /// Read data from the INI file which is specific section.
        /// </summary>
        /// <param name="Section">Section name.</param>
        /// <param name="Key">Key name.</param>
        /// <param name="strDef">Default value.</param>
        /// <returns>Value</returns>
        public string Read(string Section, string Key, string strDef)
        {
            //You don’t have to allocate memory for the string! Win API will return a string that’s the right length, but you do have to include the size of the destination, so that Win API knows how long a string it can send back. 
            //Use a maximum of 255 characters so that you don’t waste resources.
            StringBuilder temp = new StringBuilder(255);

            // The size includes the terminator, so values longer than 254 characters come back
            // truncated.
            GetPrivateProfileString(Section, Key, strDef, temp, 255, strFilePath);

            return temp.ToString();

        }

        /// <summary>
        /// Read data from the INI file which is specific section.
        /// </summary>
        /// <param name="Section">Section name.</param>
        /// <param name="Key">Key name.</param>
        /// <param name="iDef">Default value.</param>
        /// <returns>Value</returns>
        public int ReadInt(string Section, string Key, int iDef)
        {

            // Returns iDef when the key or the file is missing.
            return GetPrivateProfileInt(Section, Key, iDef, strFilePath);

        }

        #endregion
    }
}
