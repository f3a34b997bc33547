/*
 * Reports the product name and version of the winword.exe found in the newest matching folder
 * under a fixed install root. GetOfficeVersion picks the folder through GetOfficeInstallPath,
 * reads the executable's version resource through the constructor, and turns any failure into "-".
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Management;

namespace NorvoLin
{
    public class OfficeVersionInfo
    {
        public string FullVersionNumber
        {
            get { return _FullVersionNumber;}
        }

        public string FullOfficeVersionName
        {
            get { return _FullOfficeVersionName;}
        }

        private string _FullVersionNumber = "";
        private string _FullOfficeVersionName = "";

        /// <summary>
        /// Both properties stay empty strings when installPath holds no winword.exe.
        /// </summary>
        public OfficeVersionInfo(string installPath)
        {
            var winword = installPath + @"\winword.exe";
            
            if (File.Exists(winword))
            {
                //Read Version Info
                FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(winword);
                _FullVersionNumber = verInfo.ProductVersion;
                _FullOfficeVersionName = verInfo.ProductName;
            }
        }

        public static string GetOfficeVersion()
        {
            try
            {
                var pfad = GetOfficeInstallPath();
 
                if (!string.IsNullOrWhiteSpace(pfad))
                {
                    var office = new OfficeVersionInfo(pfad);

                    // The result has no space before the bracket: a product name X with version
                    // 16.0 gives "X(16.0)".
                    return office.FullOfficeVersionName + "(" + office.FullVersionNumber + ")";
                }
                    return "-";
            }
            catch
            {
                return "-";
            }
        }

        private static string GetOfficeInstallPath()
        {
            try
            {
                // Folders are sorted by name in descending order, so Office16 is tried before
                // Office15. A missing root throws and ends in the catch with an empty string.
                var officePaths = Directory.EnumerateDirectories(@"C:\Program Files\Microsoft Office\root","Office*");

                foreach (var path in officePaths.OrderByDescending(x => x))
                {
                    if (File.Exists(Path.Combine(path,"Winword.exe")))
                    {
                        return path;
                    }
                }

               return string.Empty;

            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
