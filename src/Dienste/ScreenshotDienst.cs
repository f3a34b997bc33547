using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace NorvoLin.Dienste
{
    /// <summary>
    /// Captures all monitors into a PNG file in the temp folder whose files the mail attaches.
    /// </summary>
    public class ScreenshotDienst
    {
        public string TakeScreenshot()
        {
            var tmppath = Path.Combine(Path.GetTempPath(), "Ixritra");
            Directory.CreateDirectory(tmppath);

            //Eindeutiger Dateiname, damit zwei schnelle Klicks nicht dieselbe Datei schreiben
            var ziel = Path.Combine(tmppath, "Screenshot_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + "_" + Guid.NewGuid().ToString("N") + ".png");

            //Gesamten Bildschirmbereich aller Monitore aufnehmen
            var bereich = SystemInformation.VirtualScreen;

            using (var bild = new Bitmap(bereich.Width, bereich.Height))
            {
                using (var grafik = Graphics.FromImage(bild))
                {
                    grafik.CopyFromScreen(bereich.Left, bereich.Top, 0, 0, bereich.Size);
                }

                bild.Save(ziel, ImageFormat.Png);
            }

            return ziel;
        }
    }
}
