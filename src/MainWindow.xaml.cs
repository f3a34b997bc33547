/*
 * Drives a support form that gathers machine details, an optional screen recording, screenshots
 * and extra files, and mails them as one report. The constructor fills read-only fields from the
 * environment, PfadErmittler and the version helpers. It also seeds the recipient list, and the
 * selected Empfänger later decides which version line and log attachments go into the mail. The
 * record button and btnSenden_Click share _videoZiel: a finished recording is stored there,
 * attached on send, and deleted after a successful send or on request. Screenshot paths and picked
 * files collect in two lists that btnSenden_Click reads, and the timer only blinks the recording
 * icon.
 */
using NorvoLin.Dienste;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;

namespace NorvoLin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Path of the finished recording. Null or empty means there is none, which is what both
        /// the record button and the send handler test.
        /// </summary>
        private string _videoZiel = "";
        /// <summary>
        /// Paths returned by each screenshot click, in order. On send, each file that still exists
        /// is attached.
        /// </summary>
        private List<string> _lstScreenshots=new List<string>();
        /// <summary>
        /// Files picked in the dialog. On send they are packed into one ZIP instead of being
        /// attached one by one.
        /// </summary>
        private List<string> _lstZusatzdateien = new List<string>();

        private VideoService _videoService=new VideoService();
        private ScreenshotDienst _screenshot = new ScreenshotDienst();
        
        /// <summary>
        /// Fires every 1000 ms while recording. Each tick flips the icon, so it is shown for one
        /// second and hidden for the next.
        /// </summary>
        private System.Timers.Timer tmrRecorder = new System.Timers.Timer(1000);

        public MainWindow()
        {
            InitializeComponent();

            lblSupportVersion.Content = "IXRITRA Support Version " + SupportVersion.version.ToString();

            //Als Event den Timer verwenden um das Aufnahme-Symbol blinken zu lassen
            tmrRecorder.Elapsed += TmrRecorder_Elapsed;

            txtKunde.DataContext = this;
            
            //Geo-Texte ausblenden
            lblGEO.Visibility = Visibility.Hidden;
            // Hidden here to match SelectedIndex 0 set below, which selects the first recipient
            // and so the GEORG fields.
            txtGEO.Visibility = Visibility.Hidden;

            //Empfängerliste hinzufügen
            cmbEmpfänger.Items.Add(new Empfänger { Bezeichnung = "GEORG Support", Email = "georg-support@helpdesk.example", Software = Empfänger.eSoftware.GEORG });
            cmbEmpfänger.Items.Add(new Empfänger { Bezeichnung = "GEO Support", Email = "geo-support@helpdesk.example", Software = Empfänger.eSoftware.GEO });
            // Index 0 must stay the eSoftware.GEORG entry: cmbEmpfänger_SelectionChanged maps
            // index 0 to the GEORG fields and every other index to the GEO fields.
            cmbEmpfänger.SelectedIndex = 0;

            //Username laden
            txtUsername.Text = Environment.UserName;

            //Domain laden
            txtDomain.Text = Environment.UserDomainName;

            //OS laden
            txtOS1.Text =GetOs();
            txtOS2.Text =Environment.OSVersion.ToString();

            //GEORG lesen
            txtGEORG.Text = GetGeorgVersion();
      
            //GEO lesen
            txtGEO.Text = GetGeoVersion();

        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the toggle goes onto the UI thread through the
        /// image's Dispatcher. IsVisible is false for both Hidden and Collapsed, so any non-shown
        /// state is switched to Visible.
        /// </summary>
        private void TmrRecorder_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //Logoanzeige wechseln  
            imgVideostarten.Dispatcher.Invoke(new Action(() =>
            {
                if (imgVideostarten.IsVisible)
                    imgVideostarten.Visibility = Visibility.Hidden;
                else
                    imgVideostarten.Visibility = Visibility.Visible;
            }));
       }

        /// <summary>
        /// Works as a three-state toggle keyed on the recording state and _videoZiel. A running
        /// recording is stopped and its path kept, an existing recording is deleted, and otherwise
        /// a new one starts after the user confirms. Sending is disabled only while a recording
        /// runs.
        /// </summary>
        private void btnVideoAufnahme_Click(object sender, EventArgs e)
        {
            //Ist eine Aufnahme gestartet, dann diese beenden
            if (_videoService.AufnahmeLäuft)
            {
                // btnSenden_Click attaches the returned path. The label now offers deletion, so
                // the next click takes the delete branch.
                _videoZiel = _videoService.VideoAufnahmeStoppen();

                lblbtnVideoAufnahme.Content = "Bildschirm-Aufnahme löschen";
                btnSenden.IsEnabled = true;

                tmrRecorder.Stop();
                imgVideostarten.Visibility = Visibility.Collapsed;
            }
            else
            {
                //falls bereits eine Aufzeichnung vorhanden ist, diese Löschen
                if (!string.IsNullOrWhiteSpace(_videoZiel))
                {
                    // Resetting _videoZiel to null below makes the next click fall through to
                    // starting a new recording.
                    DateiLöschen(_videoZiel);

                    _videoZiel = null;

                    lblbtnVideoAufnahme.Content = "Bildschirm-Aufnahme starten";
                    btnSenden.IsEnabled = true;

                    tmrRecorder.Stop();
                    imgVideostarten.Visibility = Visibility.Collapsed;
                }
                else
                {
                    //Keine gestartete, oder bereits fertige Aufnahme vorhanden, dann die Aufnahme starten
                    if (MessageBox.Show("Sobald Sie auf \"OK\" klicken, startet die Bildschirmaufzeichnung.\n\nBitte stellen Sie Ihr Anliegen so dar, dass es für uns nachvollziehbar ist.\r\n",
                        "IXRITRA", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        // Cancel leaves everything as it was. On OK the button becomes the stop
                        // button and sending stays blocked until the recording ends.
                        lblbtnVideoAufnahme.Content = "Bildschirm-Aufnahme stoppen";
                        imgVideostarten.Visibility = Visibility.Visible;
                        btnSenden.IsEnabled = false;


                        // Blinking starts with the recording. Both other branches stop the timer
                        // first and then collapse the icon.
                        tmrRecorder.Start();
                        _videoService.VideoAufnahmeStarten();
                    }
                }
            }
        }  
        /// <summary>
        /// Validates the form, builds the report mail with body and attachments, sends it
        /// asynchronously and then removes the temporary files. A failed validation returns before
        /// the button is disabled or the cursor changed. Any exception after that lands in the
        /// catch, which shows the full exception text, and the lines after it still reset the
        /// cursor and re-enable the button.
        /// </summary>
        private async void btnSenden_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed values are written back into the boxes, so every later check and the
            // mail body use the trimmed text.
            txtKunde.Text = txtKunde.Text.Trim();
            txtEmail.Text = txtEmail.Text.Trim();

            string zipZiel="";
            string tmppath_logarchive = "";

            try
            {
                if (txtKunde.Text.Length == 0)
                {
                    MessageBox.Show("Bitte tragen Sie Ihren Namen in das Feld Kunde ein","IXRITRA Support", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtKunde.Focus();
                    return;
                }

                if (txtEmail.Text.Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie ihre eigene E-Mailadresse ein.", "IXRITRA Support", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtEmail.Focus();
                    return;
                }

                //Mailpattern prüfen
                if (!Regex.IsMatch(txtEmail.Text, @"^((?!\.)[\w\-_.]*[^.])(@[\w\-]+)(\.[\w\-]+)+[^.\W]$", RegexOptions.IgnoreCase))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige E-Mail ein.", "IXRITRA Support", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtEmail.Focus();
                    return;
                }

                //Zu wenig Beschreibung
                if (txtProblembeschreibung.Text.Trim().Length == 0)
                {
                    MessageBox.Show("Bitte beschreiben Sie Ihr Anliegen.", "IXRITRA Support", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtProblembeschreibung.Focus();
                    return;
                }

                // From here the button stays disabled and the wait cursor shown until the end of
                // the method, on success and failure alike.
                btnSenden.IsEnabled = false;
                this.Cursor = System.Windows.Input.Cursors.Wait;

                // Disposing the message at the end of the using also disposes its attachments. The
                // explicit dispose further down happens earlier, so the files can be deleted
                // inside this block.
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress("noreply@helpdesk.example");
                    // SelectedItem is always an Empfänger here, because only such objects are
                    // added and index 0 is selected in the constructor.
                    mail.To.Add(new MailAddress(((Empfänger)cmbEmpfänger.SelectedItem).Email));

                    mail.Subject = "IXRITRA Support - " + txtKunde.Text;

                    var text = new StringBuilder();

                    text.AppendLine("Erstellt mit der Support-Version: \t" + SupportVersion.version.ToString());
                    text.AppendLine();
                    text.AppendLine("Kunde: \t" + txtKunde.Text.Trim());
                    text.AppendLine("E-Mail: \t" + txtEmail.Text.Trim());
                    text.AppendLine();
                    text.AppendLine("Username: \t" + txtUsername.Text.Trim());
                    text.AppendLine("Domain: \t" + txtDomain.Text);
                    text.AppendLine();
                    text.AppendLine("OS 1: \t" + txtOS1.Text);
                    text.AppendLine("OS 2: \t" + txtOS2.Text);
                    text.AppendLine();
                    text.AppendLine("Office-Version:  \t" + OfficeVersionInfo.GetOfficeVersion());
                    text.AppendLine();

                    // The selected recipient's software decides both these version lines and which
                    // log files are attached further down.
                    if (((Empfänger)cmbEmpfänger.SelectedItem).Software == Empfänger.eSoftware.GEORG)
                    {
                        text.AppendLine("GEORG Version: " + txtGEORG.Text);
                        text.AppendLine("Verzeichnis:   " + PfadErmittler.Georg_ProgrammVerzeichnis);
                    }
                    else
                    {
                        text.AppendLine("GEO8 Version: " + txtGEO.Text);
                        text.AppendLine("Verzeichnis:  " + PfadErmittler.Geo_ProgrammVerzeichnis);
                    }
                    text.AppendLine();

                    text.AppendLine("Beschreibung:");
                    text.AppendLine(txtProblembeschreibung.Text);

                    mail.Body = text.ToString();

                    // Only a stopped recording has a path here, because sending is disabled while
                    // one runs.
                    if (!string.IsNullOrWhiteSpace(_videoZiel))
                    {
                        mail.Attachments.Add(new Attachment(_videoZiel));
                    }

                    

                    // Screenshot files that were removed in the meantime are skipped instead of
                    // failing the send.
                    foreach(var screenshot in _lstScreenshots)
                    {
                        if(File.Exists(screenshot))
                            mail.Attachments.Add(new Attachment(screenshot));
                    }

                    // Temporary archives go to a fixed subfolder of the temp directory.
                    // CreateDirectory does nothing if the folder already exists.
                    var tmppath = System.IO.Path.Combine(Path.GetTempPath(), "Ixritra");
                    Directory.CreateDirectory(tmppath);

                    //Zusatzdateien in Zip verpacken und anhängen
                    if (_lstZusatzdateien.Any())
                    {
                        // Errors while building the ZIP are swallowed, so the mail still goes out
                        // without it. zipZiel is set before writing, so any file that was created
                        // is still deleted after a successful send.
                        try
                        {
                            zipZiel = Path.Combine(tmppath, "IXRITRA_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + ".zip");

                            using (var fileToCreate = File.OpenWrite(zipZiel))
                            using (var archive = new ZipArchive(fileToCreate, ZipArchiveMode.Create))
                            {
                                foreach (var filepath in _lstZusatzdateien)
                                {
                                    // Entries are named by file name only, so the folders the
                                    // picked files came from are not kept in the archive.
                                    archive.CreateEntryFromFile(filepath, Path.GetFileName(filepath), CompressionLevel.Optimal);
                                }
                            }

                            mail.Attachments.Add(new Attachment(zipZiel));
                        }
                        catch
                        {
                            //Fehler beim ZIP-Anhang ignorieren
                        }
                    }

                    //Log-Dateien ergänzen
                    if (((Empfänger)cmbEmpfänger.SelectedItem).Software == Empfänger.eSoftware.GEORG)
                    {
                        // Unlike the ZIP above, an error while archiving the log folder is not
                        // caught here. It ends the whole send through the outer catch.
                        var logpath = PfadErmittler.Georg_LogDateienPfad;

                        if (!string.IsNullOrWhiteSpace(logpath))
                        {
                            tmppath_logarchive = Path.Combine(tmppath, "Log-Dateien_" + DateTime.Now.ToString("yy-MM-dd_HH-mm-ss") + ".zip");

                            // includeBaseDirectory false puts the log files at the archive root
                            // instead of inside a Log-Dateien folder.
                            ZipFile.CreateFromDirectory(logpath, tmppath_logarchive, CompressionLevel.Optimal, false);

                            mail.Attachments.Add(new Attachment(tmppath_logarchive));
                        }
                    }
                    else
                    {
                        // For GEO, the log, XML and config files are attached directly. Each
                        // property gives an empty string when its file is missing, which skips
                        // that attachment.
                        if(!string.IsNullOrWhiteSpace(PfadErmittler.Geo_LogDateiPfad))
                            mail.Attachments.Add(new Attachment(PfadErmittler.Geo_LogDateiPfad));

                        if (!string.IsNullOrWhiteSpace(PfadErmittler.Geo_XmlDateiPfad))
                            mail.Attachments.Add(new Attachment(PfadErmittler.Geo_XmlDateiPfad));

                        if (!string.IsNullOrWhiteSpace(PfadErmittler.Geo_ConfigDateiPfad))
                            mail.Attachments.Add(new Attachment(PfadErmittler.Geo_ConfigDateiPfad));
                    }

                    // Port 587 with EnableSsl set is the submission port, with the connection
                    // upgraded to TLS before authenticating.
                    using (SmtpClient client = new SmtpClient("smtp.strato.de", 587))
                    {
                        //Das Passwort steht in der App.config, nicht im Programm
                        client.Credentials = new NetworkCredential("noreply@helpdesk.example", ConfigurationManager.AppSettings["SmtpPasswort"]);
                        client.EnableSsl = true;
                        // Timeout is in milliseconds, so 200000 allows 200 seconds.
                        client.Timeout = 200000;

                      // Awaiting keeps the window responsive during the upload. The rest of the
                      // method resumes on the UI thread, so the controls can be updated below.
                      await client.SendMailAsync(mail);
                    }

                    MessageBox.Show("Problembericht erfolgreich verschickt.", "IXRITRA Support", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    //Anhänge schließen, sonst sind die Dateien noch geöffnet und lassen sich nicht löschen
                    mail.Attachments.Dispose();

                    //Bildschirmaufnahme und Zip-Datei löschen
                    DateiLöschen(_videoZiel);
                    // zipZiel and tmppath_logarchive are still empty when no archive was made, and
                    // DateiLöschen ignores those.
                    DateiLöschen(zipZiel);
                    DateiLöschen(tmppath_logarchive);

                    //Die gelöschte Aufnahme wird beim nächsten Senden nicht mehr angehängt
                    _videoZiel = null;
                    // All this cleanup runs only on success. After a failure the recording and
                    // temp archives stay, so a retry attaches the same video again. The label is
                    // reset to match the now empty _videoZiel.
                    lblbtnVideoAufnahme.Content = "Bildschirm-Aufnahme starten";
                }
            }
            catch (Exception ex)
            {
                //Fehlermeldung anzeigen
                MessageBox.Show(ex.ToString(), "IXRITRA Support", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            //Cursor auf Standard setzen und Button wieder frei geben
            this.Cursor = null;
            btnSenden.IsEnabled = true;
        }
 
        /// <summary>
        /// Best-effort delete used for recordings and temp archives. Null or empty paths are
        /// ignored and any IO error is swallowed, so cleanup never interrupts the caller.
        /// </summary>
        private static void DateiLöschen(string filepath)
        {
            try
            {
                if(!string.IsNullOrEmpty(filepath))
                    File.Delete(filepath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on every window close, whether or not a recording is active, and leaves ending the
        /// running processes to _videoService.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _videoService.laufendeProzesseBeenden();
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps each field's layout space reserved while it is not
        /// shown.
        /// </summary>
        private void cmbEmpfänger_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //Versionsbeschriftung und Textfeld Anpassung je nach GEORG oder GEO
            if(cmbEmpfänger.SelectedIndex==0)
            {
                lblGEORG.Visibility = Visibility.Visible;
                txtGEORG.Visibility = Visibility.Visible;

                lblGEO.Visibility = Visibility.Hidden;
                txtGEO.Visibility = Visibility.Hidden;
            }
            else
            {
                lblGEORG.Visibility = Visibility.Hidden;
                txtGEORG.Visibility = Visibility.Hidden;

                lblGEO.Visibility = Visibility.Visible;
                txtGEO.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each click adds one capture path, and the label shows the running count, e.g.
        /// "Screenshot erstellen (3x)" after the third click.
        /// </summary>
        private void btnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            _lstScreenshots.Add(_screenshot.TakeScreenshot());

            lblScreenshot.Content = string.Format("Screenshot erstellen ({0}x)", _lstScreenshots.Count);
        }

        /// <summary>
        /// Every click first discards the previous selection, so the button works as
        /// remove-then-choose. With three files picked the label reads "3x Datei(en) entfernen",
        /// and clicking it and then cancelling the dialog leaves no extra files.
        /// </summary>
        private void btnDateiWählen_Click(object sender, RoutedEventArgs e)
        {
            //Zuerst werden die Anhänge vorhandene geleert
            if (_lstZusatzdateien.Any())
            {
                _lstZusatzdateien.Clear();
                lblDateiwähler.Content = "Zusätzliche Dateien anfügen";
            }

            //Dateiliste anhängen
            var filepicker = new System.Windows.Forms.OpenFileDialog();
            filepicker.Multiselect = true;

            if (filepicker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (filepicker.FileNames.Any())
                {
                    _lstZusatzdateien.AddRange(filepicker.FileNames);

                    lblDateiwähler.Content = string.Format("{0}x Datei(en) entfernen", _lstZusatzdateien.Count);
                }
            }
        }

        /// <summary>
        /// Reads the OS caption through WMI and returns the Caption of the first result. Unlike the
        /// version helpers it has no catch, so any WMI error goes to the caller.
        /// </summary>
        private static string GetOs()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
            using (var ergebnisse = searcher.Get())
            {
                return (from x in ergebnisse.Cast<ManagementObject>()
                        select x.GetPropertyValue("Caption").ToString()).First();
            }
        }

        /// <summary>
        /// Returns the name of the first Ver_* file in the Programm subfolder, in enumeration
        /// order, without its four-character prefix. A file Ver_5.2.1 gives "5.2.1". A missing
        /// folder, no match or any error gives "-".
        /// </summary>
        private static string GetGeorgVersion()
        {
            try
            {
                var georgPath = PfadErmittler.Georg_ProgrammVerzeichnis;

                if (string.IsNullOrEmpty(georgPath) || !Directory.Exists(georgPath))
                    return "-";

                var programmPath = Path.Combine(PfadErmittler.Georg_ProgrammVerzeichnis, "Programm");
                if (!Directory.Exists(programmPath))
                    return "-";

                var verFile = Directory.EnumerateFiles(programmPath, "Ver_*").FirstOrDefault();

                if (verFile == null)
                    return "-";

                return Path.GetFileName(verFile).Substring(4);
            }
            catch
            {
                return "-";
            }
        }

        /// <summary>
        /// Same scheme as GetGeorgVersion, except that the Ver_* file is looked for directly in the
        /// GEO program directory taken from the registry.
        /// </summary>
        private static string GetGeoVersion()
        {
            try
            {
                var programmPath = PfadErmittler.Geo_ProgrammVerzeichnis;

                if (string.IsNullOrEmpty(programmPath) || !Directory.Exists(programmPath))
                    return "-";

                var verFile = Directory.EnumerateFiles(programmPath, "Ver_*").FirstOrDefault();

                if (verFile == null)
                    return "-";

                return Path.GetFileName(verFile).Substring(4);
            }
            catch
            {
                return "-";
            }
        }
    }
}
