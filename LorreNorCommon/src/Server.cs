/*
 * Talks to the update server: it fetches text over HTTP, reads the latest release's version and
 * download address, and downloads a file with progress reporting and cancellation. Every request
 * goes through the proxy returned by the replaceable PROXY_SERVER delegate, which is invoked anew
 * on each call. JalbeTraVersion parses a three-part numeric version string and orders versions
 * number by number.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LorreNor.Common
{
    public static class Server
    {
        private const string UPDATE_SERVER = "https://updates.example/app/version.dat";
        /// <summary>
        /// Public and assignable, so callers can substitute another proxy source; the default uses
        /// the system's default web proxy.
        /// </summary>
        public static Func<IWebProxy> PROXY_SERVER = () => WebRequest.DefaultWebProxy;

        public static async Task<string> GetRequestAsync(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = PROXY_SERVER();
            // Compressed responses are decompressed before the body is read as text.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            using (var response = (HttpWebResponse)await request.GetResponseAsync())
            {
                using (var stream = response.GetResponseStream())
                {
                    using (var reader = new StreamReader(stream))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
            }
        }

        public static async Task<JalbeTraVersion> GetLatestJalbeTraVersion()
        {
            string responseText = await GetRequestAsync(UPDATE_SERVER);
            // The response is expected to hold the version on its first line and the download URL
            // on its second, e.g. "1.4.2\n<url>"; anything after the second line is ignored.
            if (responseText.Contains('\n'))
            {
                string[] split = responseText.Split('\n');
                return new JalbeTraVersion(split[0], split[1]);
            }

            throw new Exception("Version information incorrectly formatted");
        }

        public static async Task DownloadFile(
            string url,
            IProgress<double> progress,
            AsyncCompletedEventHandler complete,
            CancellationToken token,
            string saveTo)
        {
            using WebClient wc = new WebClient();
            IWebProxy defaultProxy = PROXY_SERVER();
            // Credentials are set on whatever proxy object the delegate returned, before it is
            // attached to the client.
            defaultProxy.Credentials = CredentialCache.DefaultCredentials;
            wc.Proxy = defaultProxy;
            // ProgressPercentage is an integer from 0 to 100, reported as a double.
            wc.DownloadProgressChanged += (sender, e) => { progress.Report(e.ProgressPercentage); };
            wc.DownloadFileCompleted += complete;
            using CancellationTokenRegistration registration = token.Register(wc.CancelAsync);
            await wc.DownloadFileTaskAsync(new Uri(url), saveTo);
        }
    }

    public class JalbeTraVersion : IComparable<JalbeTraVersion>
    {
        private int _major;
        private int _minor;
        private int _revision;

        public string Version { get; }
        public string DownloadURL { get; }

        public JalbeTraVersion(string version, string downloadURL)
        {
            Version = version;
            DownloadURL = downloadURL;

            // Accepts exactly three dot-separated parts made only of digits, e.g. "2.10.3" gives
            // 2, 10 and 3; anything else, such as "2.10" or "2.x.3", throws ArgumentException.
            if (version.Contains('.'))
            {
                string[] split = version.Split('.');
                if (split.Length == 3)
                {
                    if (split.All(p => Regex.IsMatch(p, @"^\d+$")))
                    {
                        int.TryParse(split[0], out _major);
                        int.TryParse(split[1], out _minor);
                        int.TryParse(split[2], out _revision);
                        return;
                    }
                }
                throw new ArgumentException("Version string not formatted correct", "version");
            }
            throw new ArgumentException("Version string not formatted correct", "version");
        }

        /// <summary>
        /// Compares major, then minor, then revision as numbers, so 1.10.0 ranks above 1.9.5 even
        /// though a string comparison would order them the other way.
        /// </summary>
        public int CompareTo(JalbeTraVersion other)
        {
            if (_major > other._major) return 1;
            if (other._major > _major) return -1;
            if (_minor > other._minor) return 1;
            if (other._minor > _minor) return -1;
            if (_revision > other._revision) return 1;
            if (other._revision > _revision) return -1;
            return 0;
        }
    }
}
