/*
 * Modal dialog that asks for an access code; a match stores the unlock marker and returns true to
 * the caller, while Exit returns false.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace NoiseReducer
{
    public partial class WelcomeCodeWindow : Window
    {
        public WelcomeCodeWindow()
        {
            InitializeComponent();
            CodeBox.Focus();
        }

        private void Unlock_Click(object sender, RoutedEventArgs e)
        {
            // Input is trimmed and compared ordinally, so case must match exactly; a wrong code
            // keeps the dialog open for another try.
            var entered = (CodeBox.Text ?? "").Trim();
            if (string.Equals(entered, WelcomeGate.UnlockCode, System.StringComparison.Ordinal))
            {
                WelcomeGate.SetUnlocked();
                // Setting DialogResult ends ShowDialog with that value; the caller treats anything
                // but true as refusal.
                DialogResult = true;
                Close();
                return;
            }

            MessageBox.Show(
                this,
                "That Welcome Code is not correct.\n\nVisit RendaTor.com to get the current code.",
                "Incorrect Code",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void WebsiteLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo { FileName = e.Uri.AbsoluteUri, UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show(this, "Could not open the website in your browser.");
            }

            // Handled is set even when launching fails, after the message box has reported it.
            e.Handled = true;
        }
    }
}
