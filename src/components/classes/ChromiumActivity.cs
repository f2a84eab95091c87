/*
 * Hosts the launcher in a borderless, fixed-size, screen-centred 900 by 560 window whose whole
 * content is a Chromium browser showing html/index.html from the application folder. A
 * JavascriptCallback built with this window is registered under the name JavascriptCallback for
 * the page's script. The public methods that touch the window or show UI run their work through
 * Dispatcher.Invoke, so they can be called from threads other than the window's.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace gta_launcher.components.classes
{
    public class ChromiumActivity : Window
    {
        ChromiumWebBrowser Chromium;

        public ChromiumActivity()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 900;
            Height = 560;

            Chromium = new ChromiumWebBrowser(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", "index.html")).AbsoluteUri);
            // The final true registers the object for asynchronous calls from script.
            Chromium.JavascriptObjectRepository.Register("JavascriptCallback", new JavascriptCallback(this), true);
            Content = Chromium;
        }

        public void InitializeWindow()
        {
            // The field is passed by ref, so LoadFromRegistry can act on or replace the browser
            // this window holds.
            C_Settings.LoadFromRegistry(ref Chromium);
        }

        public void ShutdownChromium()
        {
            Dispatcher.Invoke(() =>
            {
                // Runs on the UI thread, and Cef.Shutdown is called before the application itself
                // is told to end.
                Cef.Shutdown();
                System.Windows.Application.Current.Shutdown();
            });
        }

        public void CollapseWindow()
        {
            Dispatcher.Invoke(() => WindowState = WindowState.Minimized);
        }

        public string GetFolderPath()
        {
            // Invoke blocks the caller until the dialog closes and hands the lambda's result back
            // to the calling thread.
            return Dispatcher.Invoke(() =>
            {
                using (var Dialog = new FolderBrowserDialog())
                {
                    // A cancelled or closed dialog yields "" instead of a path.
                    return Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? Dialog.SelectedPath : "";
                }
            });
        }

        public ChromiumWebBrowser GetBrowser()
        {
            return Chromium;
        }
    }
}
