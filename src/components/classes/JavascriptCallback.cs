/*
 * Dispatches commands sent from the page in the Chromium browser to native actions of the
 * launcher. The page passes a dictionary whose keys are index strings. _RemoteActivity turns it
 * into an int-keyed map of strings, reads the command name at index 0 and reads its arguments from
 * index 1 upward. Results go back to the page by running JavaScript functions in the browser, such
 * as setupFolder, setNotifyMessage and the post_progress family. The download command runs on a
 * background task. It fetches a file list, skips files that are already present with the expected
 * size (and hash, when required), downloads the rest, and on a fresh install unpacks an archive.
 */
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Win32;
using SevenZipExtractor;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace gta_launcher.components.classes
{
    public class JavascriptCallback
    {
        /// <summary>
        /// Window wrapper used both to act on the window and to reach the browser for calls back
        /// into the page.
        /// </summary>
        ChromiumActivity Chromium;

        public JavascriptCallback(ChromiumActivity Chromium)
        {
            this.Chromium = Chromium;
        }

        public double Speed = 0;

        public void _RemoteActivity(System.Collections.Generic.Dictionary<string, object> ReceivedObject)
        {
            if(ReceivedObject == null) { 
                return;
            }
            // Every key must parse as an integer, or Int32.Parse throws. Null values become empty
            // strings, so later lookups yield "" instead of null. A key of "0" must exist, or the
            // switch lookup throws KeyNotFoundException.
            System.Collections.Generic.Dictionary<int, string> ReceivedArguments = ReceivedObject.ToDictionary(k => Int32.Parse(k.Key), k => k.Value == null ? "" : k.Value.ToString());

            switch (ReceivedArguments[0])
            {
                case "initialize":
                    Chromium.InitializeWindow();
                    break;
                case "redirect":
                    // Index 1 is the program or document to start, and index 2, when present,
                    // becomes its command-line arguments.
                    ProcessStartInfo Info = new ProcessStartInfo(ReceivedArguments[1]);
                    if(ReceivedArguments.Count > 2)
                        Info.Arguments = ReceivedArguments[2];
                    Process.Start(Info);
                    break;
                case "close":
                    Chromium.ShutdownChromium();
                    break;
                case "collapse":
                    Chromium.CollapseWindow();
                    break;
                case "browser":
                    Process.Start(ReceivedArguments[1]);
                    break;
                case "folder":
                    string Folder = Chromium.GetFolderPath();

                    // A null or empty folder sends nothing back to the page.
                    if (!String.IsNullOrEmpty(Folder))
                    {
                        // Backslashes are doubled because the path goes inside a JavaScript
                        // template literal, where a single backslash would begin an escape
                        // sequence.
                        Chromium.GetBrowser().ExecuteScriptAsync(string.Format("setupFolder(`" + Path.Combine(Folder, "selrora").Replace("\\", "\\\\") + "`)"));
                    }
                    break;
                case "config":
                    // Reads indices 1 to 3, so fewer arguments throw KeyNotFoundException.
                    C_Settings.SaveInRegistry(new string[] { ReceivedArguments[1], ReceivedArguments[2], ReceivedArguments[3] });
                    break;
                case "connect":
                    // CreateSubKey opens the key if it already exists, so each connect overwrites
                    // PlayerName and gta_sa_exe.
                    RegistryKey Registry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\SAMP");
                    Registry.SetValue("PlayerName", C_Settings.Settings.Nickname);
                    Registry.SetValue("gta_sa_exe", Path.Combine(C_Settings.Settings.Gamepath, "gta_sa.exe"));
                    Registry.Close();

                    // The page is asked to call remote_activity with redirect, which routes back
                    // into the redirect case above and starts samp.exe with the index 1 argument.
                    Chromium.GetBrowser().ExecuteScriptAsync(string.Format("remote_activity(`redirect`, `" + Path.Combine(C_Settings.Settings.Gamepath, "samp.exe").Replace("\\", "\\\\") + "`, `" + ReceivedArguments[1] + "`)"));
                    // Polls every 200 ms for a gta_sa process and exits the launcher once one
                    // appears. If the game never starts, this thread keeps polling.
                    new Thread(() =>
                    {
                        while (Process.GetProcessesByName("gta_sa").Length == 0)
                        {
                            Thread.Sleep(200);
                        };
                        Environment.Exit(0);
                    }).Start();
                    break;
                case "download":
                    var Client = new HttpClient();

                    // A non-empty result is shown to the page as a notification, and the download
                    // does not start.
                    if (!String.IsNullOrEmpty(C_Settings.GetEmptySettings()))
                    {
                        Chromium.GetBrowser().ExecuteScriptAsync(String.Format("setNotifyMessage(`" + C_Settings.GetEmptySettings() + "`)"));
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            if (!await DownloadActivity.GetInternetStatus(Client))
                            {
                                Chromium.GetBrowser().ExecuteScriptAsync("post_progress_state('no-internet')");
                                return;
                            }
                            Chromium.GetBrowser().ExecuteScriptAsync("post_progress_state('preparation')");

                            dynamic GameContent = await DownloadActivity.GetParsedJSON(Client, new System.Uri(System.Configuration.ConfigurationManager.AppSettings["GameFilesUrl"]));

                            var AssemblyFolder = AppDomain.CurrentDomain.BaseDirectory;
                            var GameFolder = Path.Combine(AssemblyFolder, C_Settings.Settings.Gamepath);
                            // The install counts as fresh unless the game folder exists and holds
                            // more than five files directly inside it, with subfolders not
                            // counted. A fresh install walks the ARCHIVE list, and any other
                            // install walks the FILES list.
                            var IsPreparationDownload = !(Directory.Exists(GameFolder) && new DirectoryInfo(GameFolder).GetFiles().Length > 5);

                            long GameSize = GameContent["GAMESIZE"];
                            long BytesRead = 0;

                            Chromium.GetBrowser().ExecuteScriptAsync("post_progress_state('work')");
                            foreach (dynamic GameFile in (IsPreparationDownload ? GameContent["ARCHIVE"] : GameContent["FILES"]))
                            {
                                if (IsPreparationDownload)
                                    GameSize = GameFile["SIZE"];

                                string DirectoryName = Path.Combine(GameFolder, GameFile["DIRECTORY"]);
                                string FileName = Path.Combine(DirectoryName, GameFile["NAME"]);

                                if (!Directory.Exists(DirectoryName))
                                {
                                    Directory.CreateDirectory(DirectoryName);
                                }

                                var ProgressHandler = new Progress<long>();
                                var ProgressEventDelay = DateTime.Now;
                                ProgressHandler.ProgressChanged += (s, e) =>
                                {
                                    BytesRead += e;
                                    // Page updates go out at most once per 250 ms, but BytesRead
                                    // grows on every report. For example, 52428800 read of
                                    // 104857600 posts '50', '50', '100'.
                                    if (ProgressEventDelay < DateTime.Now)
                                    {
                                        Chromium.GetBrowser().ExecuteScriptAsync(String.Format("post_progress('{0}', '{1}', '{2}')", ((float)BytesRead / GameSize * 100).ToString("n0"), BytesRead / 1024 / 1024, GameSize / 1024 / 1024));
                                        ProgressEventDelay = DateTime.Now + TimeSpan.FromMilliseconds(250);
                                    }
                                };
                                var FileObject = new FileInfo(FileName);

                                if (FileObject.Exists)
                                {
                                    // A file with the expected size is skipped when CHECKSUM is
                                    // false or its MD5 equals HASH. Its length is still reported
                                    // so the progress counts it.
                                    if (FileObject.Length == GameFile["SIZE"])
                                    {
                                        if (!GameFile["CHECKSUM"])
                                        {
                                            ((IProgress<long>)ProgressHandler).Report(FileObject.Length);
                                            continue;
                                        }
                                        else if (DownloadActivity.GetFileMD5Hash(Client, FileName) == GameFile["HASH"])
                                        {
                                            ((IProgress<long>)ProgressHandler).Report(FileObject.Length);
                                            continue;
                                        }
                                    }
                                }
                                // Every other case downloads the file, and FileMode.Create
                                // truncates any existing copy first.
                                await DownloadActivity.DownloadTaskAsync(Client, (string)GameFile["ADDRESS"], new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None), ProgressHandler);
                            }
                            // Extraction only follows a fresh install, and the archive is deleted
                            // once it has been unpacked.
                            if (IsPreparationDownload && File.Exists(Path.Combine(GameFolder, "build.7z")))
                            {
                                Chromium.GetBrowser().ExecuteScriptAsync("post_progress_state('zip')");
                                using (ArchiveFile Archive = new ArchiveFile(Path.Combine(GameFolder, "build.7z")))
                                {
                                    Archive.Extract(GameFolder, false);
                                }
                                File.Delete(Path.Combine(GameFolder, "build.7z"));
                            }
                            // Reached only when every step succeeds. If any step throws, the
                            // OnlyOnFaulted continuation posts the error state instead.
                            Chromium.GetBrowser().ExecuteScriptAsync("post_progress_state('end')");
                        }).ContinueWith(Download => Chromium.GetBrowser().ExecuteScriptAsync("post_progress_state('error')"), TaskContinuationOptions.OnlyOnFaulted);
                    }
                    break;
            }
        }
    }
}
