/*
 * Checks that WelcomeGate reports unlocked only after its marker is stored with the expected
 * contents, and reports locked again once the marker is cleared. Each test points XDG_CONFIG_HOME
 * at a new temporary folder and restores the previous value afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace NoiseReducer.Tests
{
    public class WelcomeGateTests : IDisposable
    {
        // ApplicationData follows XDG_CONFIG_HOME on Linux; pointing it at a temp folder keeps the
        // real user's marker untouched.
        private readonly string _configHome = Directory.CreateTempSubdirectory("noisereducer-config-").FullName;
        /// <summary>
        /// The caller's setting is saved here so Dispose can put it back, and restoring a null
        /// value removes the variable.
        /// </summary>
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public WelcomeGateTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
            Directory.Delete(_configHome, true);
        }

        [Fact]
        public void Gate_StaysLockedUntilMarkerIsStoredAndAfterItIsCleared()
        {
            Assert.False(WelcomeGate.IsUnlocked());
            WelcomeGate.SetUnlocked();
            Assert.True(WelcomeGate.IsUnlocked());
            WelcomeGate.ClearUnlocked();
            Assert.False(WelcomeGate.IsUnlocked());
        }

        [Fact]
        public void Gate_StaysLockedWhenMarkerHoldsOtherText()
        {
            var marker = Path.Combine(_configHome, "RendaTor", "NoiseFilter", "welcome_unlocked.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(marker));
            File.WriteAllText(marker, "unlocked");
            // A marker file holding other text does not unlock the gate, so the gate checks the
            // file's contents and not just that the file exists.
            Assert.False(WelcomeGate.IsUnlocked());
        }
    }
}
