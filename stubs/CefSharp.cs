// Stand-in for CefSharp and CefSharp.Wpf, which NuGet here does not serve: a plain stand-in for a browser,
// not a rebuilt one. It has no engine: it runs no script and draws nothing. On Windows the real CefSharp.Wpf package takes its place.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CefSharp
{
    public static class Cef
    {
        /// <summary>
        /// Empty in this stub. In CefSharp, Shutdown releases the browser engine.
        /// </summary>
        public static void Shutdown()
        {
        }
    }

    public class JavascriptObjectRepository
    {
        public Dictionary<string, object> Objects = new Dictionary<string, object>();

        public void Register(string Name, object Value, bool IsAsync)
        {
            Objects[Name] = Value;
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        public JavascriptObjectRepository JavascriptObjectRepository = new JavascriptObjectRepository();

        /// <summary>
        /// The address is ignored here; CefSharp loads it.
        /// </summary>
        public ChromiumWebBrowser(string Address)
        {
        }

        /// <summary>
        /// This stub only prints the script, while CefSharp runs it in the page.
        /// </summary>
        public void ExecuteScriptAsync(string Script)
        {
            Console.WriteLine(Script);
        }
    }
}
