/*
 * Helpers for the launcher's downloads that all work through an HttpClient the caller supplies.
 * They cover a reachability check against the GameFilesUrl app setting, reading a JSON manifest
 * into dictionaries, streaming a URL into a stream with per-chunk progress, and hashing a local
 * file as lowercase hex MD5 so a download can be compared with an expected hash.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace gta_launcher.components.classes
{
    public static class DownloadActivity
    {
        public static async Task<bool> GetInternetStatus(HttpClient Client)
        {
            try
            {
                // ResponseHeadersRead makes the call return once headers arrive, so only the
                // status is waited for; any exception, such as a refused connection, falls to the
                // catch and counts as offline.
                using (var Response = await Client.GetAsync(ConfigurationManager.AppSettings["GameFilesUrl"], HttpCompletionOption.ResponseHeadersRead))
                {
                    return Response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        public static async Task<object> GetParsedJSON(HttpClient Client, Uri Address)
        {
            // JavaScriptSerializer turns objects into Dictionary<string, object> and arrays into
            // object[]; numbers too large for int, such as 5000000000, come back as long.
            return new JavaScriptSerializer().DeserializeObject(await Client.GetStringAsync(Address));
        }

        public static string GetFileMD5Hash(HttpClient Client, string FileName)
        {
            using (var MD5Hash = MD5.Create())
            using (var Stream = File.OpenRead(FileName))
            {
                // BitConverter gives hyphen-separated uppercase pairs like "AB-0F", which become
                // "ab0f" here.
                return BitConverter.ToString(MD5Hash.ComputeHash(Stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        public static async Task DownloadTaskAsync(HttpClient Client, string Address, Stream Destination, IProgress<long> Progress)
        {
            // The method takes ownership of Destination and disposes it whether the download
            // succeeds or throws. EnsureSuccessStatusCode throws HttpRequestException on a
            // non-success status before any byte is written.
            using (Destination)
            using (var Response = (await Client.GetAsync(Address, HttpCompletionOption.ResponseHeadersRead)).EnsureSuccessStatusCode())
            using (var Source = await Response.Content.ReadAsStreamAsync())
            {
                var Buffer = new byte[81920];
                int Read;
                while ((Read = await Source.ReadAsync(Buffer, 0, Buffer.Length)) > 0)
                {
                    await Destination.WriteAsync(Buffer, 0, Read);
                    // Reports the size of each chunk, not a running total, so callers must add the
                    // values up; a 200000-byte body yields reports summing to 200000.
                    Progress.Report(Read);
                }
            }
        }
    }
}
