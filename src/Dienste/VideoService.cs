using System;
using System.Diagnostics;
using System.IO;

namespace NorvoLin.Dienste
{
    /// <summary>
    /// Records the desktop with the embedded ffmpeg into an .mp4 in the temp folder whose files the
    /// mail attaches.
    /// </summary>
    public class VideoService
    {
        private Process _ffmpegProzess;
        private string _videoZiel;

        /// <summary>
        /// True while the ffmpeg process started by this instance runs.
        /// </summary>
        public bool AufnahmeLäuft
        {
            get { return _ffmpegProzess != null && !_ffmpegProzess.HasExited; }
        }

        public void VideoAufnahmeStarten()
        {
            var tmppath = Path.Combine(Path.GetTempPath(), "Ixritra");
            Directory.CreateDirectory(tmppath);

            //ffmpeg aus den Ressourcen entpacken
            var ffmpegPfad = Path.Combine(tmppath, "ffmpeg.exe");
            File.WriteAllBytes(ffmpegPfad, Properties.Resources.ffmpeg);

            _videoZiel = Path.Combine(tmppath, "Bildschirmaufnahme_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + ".mp4");

            //Desktop aufnehmen, ohne Fenster; über die Standardeingabe wird später beendet
            var startInfo = new ProcessStartInfo(ffmpegPfad, "-y -f gdigrab -framerate 15 -i desktop -pix_fmt yuv420p \"" + _videoZiel + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true
            };

            _ffmpegProzess = Process.Start(startInfo);
        }

        /// <summary>
        /// Sends ffmpeg's stop key "q", waits until the file is written and returns its path.
        /// </summary>
        public string VideoAufnahmeStoppen()
        {
            _ffmpegProzess.StandardInput.Write("q");
            _ffmpegProzess.StandardInput.Close();
            _ffmpegProzess.WaitForExit();

            _ffmpegProzess.Dispose();
            _ffmpegProzess = null;

            return _videoZiel;
        }

        public void laufendeProzesseBeenden()
        {
            //Nur den selbst gestarteten Prozess beenden
            if (AufnahmeLäuft)
            {
                _ffmpegProzess.Kill();
                _ffmpegProzess.WaitForExit();
            }
        }
    }
}
