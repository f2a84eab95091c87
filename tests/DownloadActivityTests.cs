/*
 * Runs DownloadActivity against a local HttpListener on port 18777 that serves a JSON manifest and
 * a 200000-byte file from memory and answers 404 to any other path. Each test starts its own
 * listener and closes it when done. The tests cover reading the manifest, a download with progress
 * and MD5 check, a failed download, and the reachability check before and after the server goes
 * away.
 */
using gta_launcher.components.classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace gta_launcher.tests
{
    public class DownloadActivityTests
    {
        const string Files = "http://127.0.0.1:18777/files/";
        /// <summary>
        /// Bytes cycle through 0 to 250, so index 251 holds 0 again.
        /// </summary>
        static readonly byte[] Data = Enumerable.Range(0, 200000).Select(i => (byte)(i % 251)).ToArray();
        /// <summary>
        /// GAMESIZE exceeds int.MaxValue to force a long from the deserializer, SIZE matches Data's
        /// length, and HASH must equal the MD5 of Data for the download test to pass.
        /// </summary>
        static readonly string GameFiles = "{\"GAMESIZE\": 5000000000, \"ARCHIVE\": [], \"FILES\": [{\"NAME\": \"data.bin\", \"DIRECTORY\": \"models\", "
            + "\"SIZE\": 200000, \"ADDRESS\": \"" + Files + "data.bin\", \"CHECKSUM\": true, \"HASH\": \"415d6e662118c229c6ad3f950c24702a\"}]}";

        /// <summary>
        /// Adds up the per-chunk counts synchronously, so Total is complete as soon as the
        /// download's await returns, unlike Progress&lt;T&gt;, which posts its callbacks.
        /// </summary>
        class ProgressSum : IProgress<long>
        {
            public long Total;

            public void Report(long Value)
            {
                Total += Value;
            }
        }

        static HttpListener Serve()
        {
            // Lookup uses AbsolutePath, so a query string does not change which body is served.
            var Served = new Dictionary<string, byte[]>
            {
                { "/files/gamefiles.json", Encoding.UTF8.GetBytes(GameFiles) },
                { "/files/data.bin", Data }
            };
            var Listener = new HttpListener();
            Listener.Prefixes.Add(Files);
            Listener.Start();
            // The loop ends when Close makes GetContextAsync throw, and the empty catch lets that
            // end pass silently.
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        var Context = await Listener.GetContextAsync();
                        byte[] Body;
                        if (!Served.TryGetValue(Context.Request.Url.AbsolutePath, out Body))
                        {
                            Context.Response.StatusCode = 404;
                            Body = Encoding.UTF8.GetBytes("Not Found");
                        }
                        Context.Response.ContentLength64 = Body.Length;
                        Context.Response.OutputStream.Write(Body, 0, Body.Length);
                        Context.Response.Close();
                    }
                }
                catch { }
            });
            return Listener;
        }

        [Fact]
        public async Task GetParsedJSONIsReadAsTheDownloadCaseReadsIt()
        {
            var Listener = Serve();
            try
            {
                // dynamic lets the test index straight into the deserialized dictionaries and
                // arrays.
                dynamic GameContent = await DownloadActivity.GetParsedJSON(new HttpClient(), new Uri(Files + "gamefiles.json"));
                long GameSize = GameContent["GAMESIZE"];
                Assert.Equal(5000000000L, GameSize);

                int Count = 0;
                foreach (dynamic Entry in GameContent["FILES"])
                {
                    // SIZE comes back as int, and dynamic promotes it to compare with the long
                    // literal.
                    bool SameSize = 200000L == Entry["SIZE"];
                    bool Checksum = Entry["CHECKSUM"];
                    Assert.True(SameSize && Checksum);
                    Assert.Equal(Files + "data.bin", (string)Entry["ADDRESS"]);
                    Count++;
                }
                Assert.Equal(1, Count);
            }
            finally
            {
                Listener.Close();
            }
        }

        [Fact]
        public async Task DownloadTaskAsyncWritesTheFileThatGetFileMD5HashChecks()
        {
            var Listener = Serve();
            var FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            try
            {
                var Client = new HttpClient();
                var Progress = new ProgressSum();

                // DownloadTaskAsync disposes this FileStream, which releases the FileShare.None
                // lock so the file can be read back below.
                await DownloadActivity.DownloadTaskAsync(Client, Files + "data.bin", new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None), Progress);

                Assert.Equal(Data.Length, Progress.Total);
                Assert.Equal(Data, File.ReadAllBytes(FileName));
                Assert.Equal("415d6e662118c229c6ad3f950c24702a", DownloadActivity.GetFileMD5Hash(Client, FileName));

                // The 404 makes EnsureSuccessStatusCode throw before reading; this second stream
                // truncates the file and is still disposed by the method.
                await Assert.ThrowsAsync<HttpRequestException>(() => DownloadActivity.DownloadTaskAsync(Client, Files + "missing.bin", new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None), Progress));
                // The unchanged total shows that nothing is reported when the request fails.
                Assert.Equal(Data.Length, Progress.Total);
            }
            finally
            {
                Listener.Close();
                File.Delete(FileName);
            }
        }

        [Fact]
        public async Task GetInternetStatusFollowsTheFilesServer()
        {
            var Listener = Serve();
            var Client = new HttpClient();

            // Passes only when the GameFilesUrl setting points at this listener's address.
            Assert.True(await DownloadActivity.GetInternetStatus(Client));
            Listener.Close();
            // With the listener closed, the request fails, and the caught exception turns into
            // false.
            Assert.False(await DownloadActivity.GetInternetStatus(Client));
        }
    }
}
