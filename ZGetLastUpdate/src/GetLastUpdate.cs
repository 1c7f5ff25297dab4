/*
 * Downloads a text file from the UpdateUrl setting and returns the token after "ProductVersion ="
 * as an already-completed task, blocking the caller until the download ends. GetValueAfter does
 * the parsing and returns "0" when the key is absent. CheckInternetConnectionAsync reports whether
 * the ConnectionCheckUrl setting can be opened.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ZGetLastUpdate
{
    public class GetLastUpdate
    {
        public static Task<string> GetTxt()
        {
            WebClient client = new WebClient();
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            byte[] data = null;

            try
            {
                Task task = Task.Run(() => data = client.DownloadData(My.MySettings.Default.UpdateUrl));
                task.Wait();
            }
            catch (Exception n)
            {
                // do nothing if failed
            }

            // A failed download leaves data null and yields an empty string, which differs from the
            // "0" returned when the key is missing.
            if (data == null)
                return Task.FromResult(string.Empty);

            string text = Encoding.UTF8.GetString(data);
            string version = GetValueAfter(text, "ProductVersion =");
            return Task.FromResult(version);
        }

        public static string GetValueAfter(string line, string param)
        {
            // The key is used as a regex and needs whitespace on both sides, so a key at the very
            // start of the text gives "0". Example: "a ProductVersion = 1.2.3 b" splits into "a"
            // and "1.2.3 b", and the first whitespace-separated token, "1.2.3", is returned.
            param = "\\s+" + param + "\\s+";
            var splitParam = Regex.Split(line, param);

            if (splitParam.Length <= 1)
                return "0";

            return Regex.Split(splitParam[1], "\\s+")[0];
        }

        public static Task<bool> CheckInternetConnectionAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        // Opening and disposing the stream is the whole check, and any exception
                        // gives false.
                        using (client.OpenRead(My.MySettings.Default.ConnectionCheckUrl))
                            return true;
                    }
                }
                catch (Exception n)
                {
                    return false;
                }
            });
        }
    }
}
