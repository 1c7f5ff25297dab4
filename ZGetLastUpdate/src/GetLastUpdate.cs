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
            WebClient g = new WebClient();
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            byte[] f = null;

            try
            {
                Task task = Task.Run(() => f = g.DownloadData(My.MySettings.Default.UpdateUrl));
                // Wait blocks the caller, so the returned Task is always already completed.
                task.Wait();
            }
            catch (Exception n)
            {
                // do nothing if failed
            }

            // A failed download leaves f null and yields an empty string, which differs from the
            // "0" returned when the key is missing.
            if (f == null)
                return Task.FromResult(string.Empty);

            string c = Encoding.UTF8.GetString(f);
            string i = GetitemWithoutQuotation(c, "ProductVersion =");
            return Task.FromResult(i);
        }

        public static string GetitemWithoutQuotation(string line, string param)
        {
            // The parameter is used as a regex pattern, so its own metacharacters are not escaped,
            // and whitespace is required on both sides, so "ProductVersion =" at the very start of
            // the text never matches.
            param = "\\s+" + param + "\\s+";
            var splitParam = Regex.Split(line, param);

            // No match means no version was found; "0" is returned rather than an empty string.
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
