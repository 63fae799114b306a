/*
 * Records whether the access gate has been passed, as a small text marker file under the user's
 * roaming application data folder. Reading treats a missing, unreadable or differing file as
 * locked; writing creates the folder first.
 */
using System;
using System.IO;

namespace NoiseReducer
{
    internal static class WelcomeGate
    {
        private const string ProductFolderName = "NoiseFilter";
        private const string MarkerFileName = "welcome_unlocked.txt";
        private const string MarkerValue = "unlocked_v1";

        /// <summary>Current access code (update on RendaTor.com when it changes).</summary>
        public static string UnlockCode => "FreeRendaTorTools";

        /// <summary>
        /// Computed on each access, so the folder lookup repeats on every call.
        /// </summary>
        private static string MarkerPath
        {
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "RendaTor", ProductFolderName, MarkerFileName);
            }
        }

        public static bool IsUnlocked()
        {
            try
            {
                if (!File.Exists(MarkerPath))
                    return false;
                // Content is trimmed before the ordinal compare, so a trailing newline in the file
                // still counts as unlocked.
                return string.Equals(File.ReadAllText(MarkerPath).Trim(), MarkerValue, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the reader, this method does not catch write failures, so they propagate to the
        /// dialog's click handler.
        /// </summary>
        public static void SetUnlocked()
        {
            var dir = Path.GetDirectoryName(MarkerPath);
            if (string.IsNullOrEmpty(dir))
                return;
            Directory.CreateDirectory(dir);
            File.WriteAllText(MarkerPath, MarkerValue);
        }

        /// <summary>Removes the marker so the gate appears on next launch.</summary>
        public static void ClearUnlocked()
        {
            try
            {
                if (File.Exists(MarkerPath))
                    File.Delete(MarkerPath);
            }
            catch
            {
                // ignore
            }
        }
    }
}
