/*
 * Lets the user pick an audio file, read the profile length and reduction amount from text boxes,
 * choose a WAV output path, and run noise reduction on a background task. The chosen path is kept
 * in a field between the browse and filter clicks. Both buttons are disabled during a run and
 * re-enabled whatever the outcome; on success the output folder is opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace NoiseReducer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Full path from the last successful browse; null until then, and a cancelled dialog keeps
        /// the earlier choice.
        /// </summary>
        private string _selectedFile;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void ShowError(string message, string title = "Error")
        {
            MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowInfo(string message, string title = "Info")
        {
            MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Title = "Select audio file",
                    Filter = "Audio Files|*.wav;*.aiff;*.aif;*.pcm;*.alac;*.mp3;*.aac;*.m4a;*.ogg;*.wma;*.amr;*.opus;*.mid;*.midi;*.ra;*.au;*.voc;*.snd;*.flac|All Files|*.*"
                };

                if (dlg.ShowDialog() == true)
                {
                    _selectedFile = dlg.FileName;
                    SelectedFileText.Text = Path.GetFileName(_selectedFile);
                    StatusText.Text = "Ready to filter";
                }
            }
            catch (Exception ex)
            {
                ShowError("Error while selecting file:\n" + ex.Message);
            }
        }

        private async void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            // The file can vanish between browse and filter, so its existence is checked again
            // here.
            if (string.IsNullOrWhiteSpace(_selectedFile) || !File.Exists(_selectedFile))
            {
                ShowError("Please select an audio file first.", "No File");
                return;
            }

            float profileSeconds;
            // Unparseable text falls back to a default, and any number is clamped, e.g. 25 seconds
            // becomes 10 and 0 becomes 0.1; parsing follows the current culture.
            if (!float.TryParse(ProfileSecondsBox.Text, out profileSeconds))
                profileSeconds = 1.0f;
            profileSeconds = Math.Max(0.1f, Math.Min(10f, profileSeconds));

            float reductionDb;
            // Reduction falls back to 12 dB and is clamped to 0..60, so 80 becomes 60.
            if (!float.TryParse(ReductionDbBox.Text, out reductionDb))
                reductionDb = 12f;
            reductionDb = Math.Max(0f, Math.Min(60f, reductionDb));

            var save = new SaveFileDialog
            {
                Title = "Save filtered audio as",
                Filter = "WAV File|*.wav",
                FileName = Path.GetFileNameWithoutExtension(_selectedFile) + "_filtered.wav"
            };

            // Cancelling the save dialog aborts before any UI state changes.
            if (save.ShowDialog() != true)
                return;

            var outputPath = save.FileName;

            try
            {
                StatusText.Text = "Filtering noise...";
                FilterButton.IsEnabled = false;
                BrowseButton.IsEnabled = false;

                // The worker runs off the UI thread so the window stays responsive; after the
                // await, execution resumes on the UI thread, so the controls can be updated
                // directly, and worker exceptions land in the catch below.
                await Task.Run(() =>
                {
                    NoiseFilterWorker.ReduceNoise(_selectedFile, outputPath, profileSeconds, reductionDb);
                });

                StatusText.Text = "Done";
                ShowInfo("Noise filtering complete!\nSaved as:\n" + outputPath, "Finished");

                var folder = Path.GetDirectoryName(outputPath);
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = "Error";
                ShowError("Error while filtering audio:\n" + ex.Message);
            }
            finally
            {
                FilterButton.IsEnabled = true;
                BrowseButton.IsEnabled = true;
            }
        }

        private void WebsiteLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Shell execution hands the link to the default handler; failures are swallowed
                // and the event stays unhandled.
                Process.Start(new ProcessStartInfo { FileName = e.Uri.ToString(), UseShellExecute = true });
                e.Handled = true;
            }
            catch
            {
                // avoid crashing if link fails
            }
        }
    }
}
