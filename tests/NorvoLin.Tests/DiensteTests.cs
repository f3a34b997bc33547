/*
 * Runs both capture services against the real desktop: two quick screenshots must be distinct PNG
 * files the size of the virtual screen, and a recording must report running after start and
 * stopped after either a normal stop or a forced end.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NorvoLin.Dienste;
using Xunit;

namespace NorvoLin.Tests
{
    public class DiensteTests
    {
        [Fact]
        public void ZweiScreenshotsSindZweiPngDateienInBildschirmgröße()
        {
            var dienst = new ScreenshotDienst();

            var erster = dienst.TakeScreenshot();
            var zweiter = dienst.TakeScreenshot();

            // Distinct paths come from the GUID in each file name, since both captures usually
            // fall within the same second.
            Assert.NotEqual(erster, zweiter);
            foreach (var datei in new[] { erster, zweiter })
            {
                using (var bild = Image.FromFile(datei))
                {
                    Assert.Equal(SystemInformation.VirtualScreen.Size, bild.Size);
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, bild.RawFormat);
                }
            }
        }

        [Fact]
        public void AufnahmeStartenUndStoppenLiefertDieDatei()
        {
            var video = new VideoService();

            video.VideoAufnahmeStarten();
            Assert.True(video.AufnahmeLäuft);

            // Stopping waits for the process to exit, so the returned file should already exist.
            var ziel = video.VideoAufnahmeStoppen();
            Assert.False(video.AufnahmeLäuft);
            Assert.True(File.Exists(ziel));
        }

        [Fact]
        public void LaufendeAufnahmeWirdBeimSchließenBeendet()
        {
            var video = new VideoService();
            video.VideoAufnahmeStarten();

            video.laufendeProzesseBeenden();

            Assert.False(video.AufnahmeLäuft);
        }
    }
}
