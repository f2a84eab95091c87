/*
 * Keeps the nickname, game path and graphics setting in one static struct stored under a per-user
 * registry key. SaveInRegistry updates the struct and key together, LoadFromRegistry reads them
 * back and hands them to the page's loadSettings script, and GetEmptySettings validates whatever
 * was last loaded or saved.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows;

using Microsoft.Win32;
namespace gta_launcher.components.classes
{
    class C_Settings
    {
        public struct S_Settings
        {
            public string Nickname, Gamepath, Graphics;
        }
        public static S_Settings Settings;

        /// <summary>
        /// Expects at least three args, in nickname, gamepath, graphics order.
        /// </summary>
        public static void SaveInRegistry(params string[] args)
        {
            var key = Registry.CurrentUser.CreateSubKey(@"Software\GTAConfig");
            key.SetValue("nickname", Settings.Nickname = args[0]);
            key.SetValue("gamepath", Settings.Gamepath = args[1]);
            key.SetValue("graphics", Settings.Graphics = args[2]);

            key.Close();
        }

        public static void LoadFromRegistry(ref ChromiumWebBrowser ChromiumWeb)
        {
            try
            {
                // A missing key gives null here, so the next line throws and the empty catch skips
                // loading.
                var key = Registry.CurrentUser.OpenSubKey(@"Software\GTAConfig");
                Settings.Nickname = (string)key.GetValue("nickname");
                Settings.Gamepath = (string)key.GetValue("gamepath");
                Settings.Graphics = (string)key.GetValue("graphics");
                ChromiumWeb.ExecuteScriptAsync(
                    "loadSettings(`" + EscapeScript(Settings.Nickname) + "`, `" + EscapeScript(Settings.Gamepath) + "`, `" + EscapeScript(Settings.Graphics) + "`)"
                );

                key.Close();
            }
            catch { }
        }

        private static string EscapeScript(string value)
        {
            if (value == null)
                return "";
            // Backslashes go first so the escapes added for backtick and dollar aren't doubled:
            // a`\ becomes a\`\\.
            return value.Replace("\\", "\\\\").Replace("`", "\\`").Replace("$", "\\$");
        }

        public static string GetEmptySettings()
        {
            if(string.IsNullOrEmpty(Settings.Nickname)) 
                return "Заполните поле для ввода имени!";
            if (string.IsNullOrEmpty(Settings.Gamepath)) 
                return "Путь до игры не выбран!";
            if (Regex.IsMatch(Settings.Gamepath, @"\p{IsCyrillic}")) 
                return "Путь до игры не должен содержать русские символы!";
            // Empty means every check passed; only the first failure is reported.
            return "";
        }
    }
}
