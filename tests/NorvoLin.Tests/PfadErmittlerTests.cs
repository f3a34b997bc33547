using System;
using System.IO;
using Xunit;

namespace NorvoLin.Tests
{
    public class PfadErmittlerTests
    {
        [Fact]
        public void GeorgVerzeichnisIstDasMitDerNeuestenClientIni()
        {
            // Mono nimmt LocalApplicationData aus XDG_DATA_HOME; der statische Konstruktor liest es einmal
            var basis = Path.Combine(Path.GetTempPath(), "NorvoLinTest_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", basis);
            var client = Path.Combine(basis, "GEOSOFT", "GEORG Client");

            ClientIniAnlegen(client, "E__Alt", DateTime.Now.AddDays(-2));
            ClientIniAnlegen(client, "D__Prog_GEORG", DateTime.Now.AddDays(-1));
            ClientIniAnlegen(client, "X_Fremd", DateTime.Now);

            Assert.Equal(@"D:\Prog\GEORG", PfadErmittler.Georg_ProgrammVerzeichnis);
        }

        private static void ClientIniAnlegen(string client, string ordner, DateTime geschrieben)
        {
            var ini = Path.Combine(client, ordner, "ini");
            Directory.CreateDirectory(ini);
            var datei = Path.Combine(ini, "Client.ini");
            File.WriteAllText(datei, "[Client]");
            File.SetLastWriteTime(datei, geschrieben);
        }
    }
}
