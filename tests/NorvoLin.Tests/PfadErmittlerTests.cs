/*
 * Checks PfadErmittler's lookups against a folder and registry layout built in a temp directory
 * before PfadErmittler is first read. Three client ini files with staggered write times decide the
 * program folder, and a truncated XML file reached through a registry value decides the XML and
 * config paths the tests expect.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace NorvoLin.Tests
{
    public class PfadErmittlerTests
    {
        /// <summary>
        /// A fresh GUID per run keeps files from earlier runs out of the folder scan.
        /// </summary>
        private static readonly string basis = Path.Combine(Path.GetTempPath(), "NorvoLinTest_" + Guid.NewGuid().ToString("N"));

        // Der statische Konstruktor von PfadErmittler liest Ordner und Registry nur einmal, daher wird vorher alles angelegt
        static PfadErmittlerTests()
        {
            // Mono nimmt LocalApplicationData aus XDG_DATA_HOME
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", basis);
            var client = Path.Combine(basis, "GEOSOFT", "GEORG Client");

            ClientIniAnlegen(client, "E__Alt", DateTime.Now.AddDays(-2));
            // The test expects this folder, not the newer X_Fremd, to yield D:\Prog\GEORG.
            ClientIniAnlegen(client, "D__Prog_GEORG", DateTime.Now.AddDays(-1));
            ClientIniAnlegen(client, "X_Fremd", DateTime.Now);

            // Unter Mono liegt HKEY_CURRENT_USER in ~/.mono/registry; die Geo8.xml ist abgebrochen
            var geo = Path.Combine(basis, "Geo8");
            Directory.CreateDirectory(geo);
            File.WriteAllText(Path.Combine(geo, "Geo8.xml"), "<Geo8Einstellungen><PFADANGABEN>");
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\IXRITRA\Geo8.NET", "Serverpfad", geo);
        }

        [Fact]
        public void GeorgVerzeichnisIstDasMitDerNeuestenClientIni()
        {
            Assert.Equal(@"D:\Prog\GEORG", PfadErmittler.Georg_ProgrammVerzeichnis);
        }

        [Fact]
        public void DefekteGeo8XmlWirdAngehängtOhneConfigDatei()
        {
            Assert.Equal(Path.Combine(basis, "Geo8", "Geo8.xml"), PfadErmittler.Geo_XmlDateiPfad);
            Assert.Equal("", PfadErmittler.Geo_ConfigDateiPfad);
        }

        private static void ClientIniAnlegen(string client, string ordner, DateTime geschrieben)
        {
            var ini = Path.Combine(client, ordner, "ini");
            Directory.CreateDirectory(ini);
            var datei = Path.Combine(ini, "Client.ini");
            File.WriteAllText(datei, "[Client]");
            // Write time is set after writing, because writing the file stamps it with the current
            // time.
            File.SetLastWriteTime(datei, geschrieben);
        }
    }
}
