/*
 * Resolves, once per process, where the two client programs and their log and settings files live.
 * The static constructor sets the fields in a required order: the search roots first, then the
 * GEORG directory from encoded folder names, then the GEO directory from the registry, and last
 * the GEO config path, which reads Geo8.xml under the GEO directory. The log and Geo8.xml
 * properties check the file system again on each access and give an empty string when nothing
 * exists. The two directory properties may also be null.
 */
using System;
using System.Linq;
using System.Management;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace NorvoLin
{
    static class PfadErmittler
    {
        private static readonly string roamingAppdata;
        private static readonly string localAppdata;

        private static readonly string[] GEORG_PATHS;
        private static readonly string GEO_PATH;

        /// <summary>
        /// Accepts folder names that encode a drive path, as a letter followed by two underscores,
        /// or a UNC path, as two underscores followed by four dot-separated number groups and an
        /// underscore.
        /// </summary>
        private static readonly Regex pathpattern = new Regex("^[A-Za-z]__|^__\\d{1,3}(?>\\.\\d{1,3}){3}_");

        private static readonly string _georg_programmVerzeichnis;
        private static readonly string _geo_programmVerzeichnis;
        private static readonly string _geo_configdateipfad;

        public static string Georg_ProgrammVerzeichnis
        {
            get { return _georg_programmVerzeichnis; }
        }

        /// <summary>
        /// Recomputed on every read, so a log folder created after start-up is still found. An
        /// unresolved directory and a missing folder both give an empty string.
        /// </summary>
        public static string Georg_LogDateienPfad
        {
            get
            {
                if (_georg_programmVerzeichnis == null)
                    return "";

                var logPath = Path.Combine(_georg_programmVerzeichnis, "Daten", "Log-Dateien");
 
                if (!Directory.Exists(logPath))
                    return "";

                return logPath;
            }
        }

        public static string Geo_ProgrammVerzeichnis
        {
            get { return _geo_programmVerzeichnis; }
        }

        public static string Geo_LogDateiPfad
        {
            get
            {
                // Built from the roaming GEO folder and the current user name, e.g. user mm gives
                // ...\Geo8.NET\mm_Geo8.NET_Meldungen.log. It does not depend on the registry
                // directory.
                var filepath = GEO_PATH + "\\" + Environment.UserName + "_Geo8.NET_Meldungen.log";

                if (!File.Exists(filepath))
                    return "";

                return filepath;
            }
        }

        public static string Geo_XmlDateiPfad
        {
            get
            {
                if (string.IsNullOrEmpty(Geo_ProgrammVerzeichnis))
                    return "";

                var filepath = Path.Combine(Geo_ProgrammVerzeichnis, "Geo8.xml");

                if (!File.Exists(filepath))
                    return "";

                return filepath;
            }
        }

        public static string Geo_ConfigDateiPfad
        {
            get { return _geo_configdateipfad; }
        }

        static PfadErmittler()
        {
            roamingAppdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            localAppdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Static field initializers, including pathpattern, run before this body. Both roots
            // must be set before GetInstallationsVerzeichnisGEORG scans them.
            GEORG_PATHS = new string[] {
                @"C:\ProgramData\IXRITRA\GEORG Client",
                localAppdata + @"\GEOSOFT\GEORG Client" 
            };
            
            GEO_PATH = roamingAppdata + @"\Geosoft\Geo8.NET";

            _georg_programmVerzeichnis=GetInstallationsVerzeichnisGEORG();
            // Must run before GetConfigDateiGEO, which reads Geo8.xml through
            // Geo_ProgrammVerzeichnis and would otherwise see null.
            _geo_programmVerzeichnis=GetInstallationsVerzeichnisGEO();
            _geo_configdateipfad = GetConfigDateiGEO();
        }

        /// <summary>
        /// Collects subfolders of both roots whose names match pathpattern, picks one, and decodes
        /// its name back into a path. With several candidates, the one whose ini\Client.ini was
        /// written most recently wins. Folders without that file are ignored, and if none has it
        /// the result is null. On equal write times the folder met first is kept.
        /// </summary>
        private static string GetInstallationsVerzeichnisGEORG()
        {
            var candidateDirectories = GEORG_PATHS
                .Where(path => Directory.Exists(path))
                .SelectMany(path => Directory.GetDirectories(path, "?_*"))
                .Select(path => new DirectoryInfo(path))
                .Where(info => pathpattern.IsMatch(info.Name))
                .ToArray();

            if (candidateDirectories.Length == 0)
                return null;

            DirectoryInfo relevantDirectory = null;

            if (candidateDirectories.Length == 1) 
            {
                relevantDirectory = candidateDirectories[0];
            }
            else 
            {
                FileInfo lastWritten=null;

                foreach (var directory in candidateDirectories)
                {
                    var clientIni = new FileInfo(Path.Combine(directory.FullName, "ini","Client.ini"));

                    if(clientIni.Exists)
                    {
                        if (lastWritten == null || lastWritten.LastWriteTime < clientIni.LastWriteTime)
                        {
                            lastWritten = clientIni;
                            relevantDirectory = directory;
                        }
                    }
                }

                if (relevantDirectory == null)
                    return null;
            }

            var dirName = relevantDirectory.Name;

            if(dirName.StartsWith("__"))
            {
                // UNC form: each underscore becomes a backslash, so the two leading underscores
                // turn into the leading \\ of the server path.
                return dirName.Replace('_', '\\');
            }

            // Drive form: C__Prog_Client gives "C" plus a colon, then "_Prog_Client" with its
            // underscores turned into backslashes, which makes C:\Prog\Client.
            return dirName[0] + ":" + dirName.Substring(2).Replace('_', '\\');
        }

        /// <summary>
        /// Registry.GetValue returns null when the key is missing and the given default "" when
        /// only the value is missing. Callers therefore see null or an empty string when there is
        /// no install.
        /// </summary>
        private static string GetInstallationsVerzeichnisGEO()
        {
            try
            {
                var value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\IXRITRA\Geo8.NET", "Serverpfad", "");

                return value?.ToString();
            }
            catch
            {
                return null;
            }
        }

        private static string GetConfigDateiGEO()
        {
            // Runs inside the static constructor, so an unreadable or malformed Geo8.xml must not
            // throw here: it gives "", like a missing config file.
            if (string.IsNullOrEmpty(Geo_XmlDateiPfad))
                return "";

            var geo8xml = new XmlDocument();

            try
            {
                geo8xml.Load(Geo_XmlDateiPfad);
            }
            catch
            {
                return "";
            }

            // The XPath is absolute, so it matches only under a Geo8Einstellungen root. A missing
            // node or PFAD attribute gives null through the ?. chain instead of throwing.
            var basisPfad = geo8xml.DocumentElement.SelectSingleNode("/Geo8Einstellungen/PFADANGABEN/PARAMETER")?.Attributes["PFAD"]?.InnerText;

            if (string.IsNullOrEmpty(basisPfad) || !Directory.Exists(basisPfad))
                return "";

            var configPfad = Path.Combine(basisPfad, "Voreinstellungen", "GEO8.config");

            if (File.Exists(configPfad))
                return configPfad;

            return "";
        }
    }
}
