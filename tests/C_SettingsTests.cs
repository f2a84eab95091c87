/*
 * Checks C_Settings against the real current-user registry and its static Settings object. Saving
 * writes three named values under Software\GTAConfig and mirrors them in Settings, and
 * GetEmptySettings returns a message for a missing nickname, a missing game path or a path with
 * Cyrillic letters, and an empty message when both are acceptable.
 */
using gta_launcher.components.classes;
using Microsoft.Win32;
using Xunit;

namespace gta_launcher.tests
{
    public class C_SettingsTests
    {
        [Fact]
        public void SaveInRegistryStoresTheSettings()
        {
            // The array order is nickname, game path, graphics, as the asserts below show.
            C_Settings.SaveInRegistry(new string[] { "Player", @"C:\Games\GTA", "high" });

            var Key = Registry.CurrentUser.OpenSubKey(@"Software\GTAConfig");
            Assert.Equal("Player", Key.GetValue("nickname"));
            Assert.Equal(@"C:\Games\GTA", Key.GetValue("gamepath"));
            Assert.Equal("high", Key.GetValue("graphics"));
            Key.Close();
            Assert.Equal("Player", C_Settings.Settings.Nickname);
            Assert.Equal(@"C:\Games\GTA", C_Settings.Settings.Gamepath);
            Assert.Equal("high", C_Settings.Settings.Graphics);
        }

        [Theory]
        [InlineData("", @"C:\Games\GTA", "Заполните поле для ввода имени!")]
        [InlineData("Player", "", "Путь до игры не выбран!")]
        [InlineData("Player", @"C:\Игры\GTA", "Путь до игры не должен содержать русские символы!")]
        [InlineData("Player", @"C:\Games\GTA", "")]
        public void GetEmptySettingsNamesWhatIsMissing(string Nickname, string Gamepath, string Message)
        {
            // Settings is static and shared across tests, so each case sets both fields it depends
            // on; Graphics is left as it is.
            C_Settings.Settings.Nickname = Nickname;
            C_Settings.Settings.Gamepath = Gamepath;

            Assert.Equal(Message, C_Settings.GetEmptySettings());
        }
    }
}
