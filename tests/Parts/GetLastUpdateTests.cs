/*
 * Tests for the update check's text fetch. Each server test points the settings' update URL at a
 * loopback server, or at a port with nothing listening, and checks the version string GetTxt
 * returns. GetValueAfter is also tested directly on plain strings. Fetch puts the URL back
 * afterwards, so a test leaves the shared setting as it found it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZGetLastUpdate;
using Xunit;

namespace Tests.Parts
{
    /// <summary>
    /// xUnit runs test classes that share a collection name one after another. Fetch changes a
    /// static settings value, so a class running in parallel with this one could read the test URL.
    /// </summary>
    [Collection("update settings")]
    public class GetLastUpdateTests
    {
        /// <summary>
        /// Blocks on the task's Result. The finally restores the previous URL even when the fetch
        /// throws or an assertion in the caller fails.
        /// </summary>
        static string Fetch(string url)
        {
            var before = ZGetLastUpdate.My.MySettings.Default.UpdateUrl;
            ZGetLastUpdate.My.MySettings.Default.UpdateUrl = url;
            try { return GetLastUpdate.GetTxt().Result; }
            finally { ZGetLastUpdate.My.MySettings.Default.UpdateUrl = before; }
        }

        [Fact]
        public void GetTxtReadsTheVersionFromTheServer()
        {
            using (var server = new LocalServer("Updater\nProductVersion = 19.4.2\nNotes = none\n"))
                Assert.Equal("19.4.2", Fetch(server.Url));
        }

        [Fact]
        public void GetTxtGivesZeroWhenTheKeyIsMissing()
        {
            // A body without the key gives "0", not an empty string.
            using (var server = new LocalServer("Updater\nSomethingElse = 1\n"))
                Assert.Equal("0", Fetch(server.Url));
        }

        [Fact]
        public void GetTxtGivesEmptyWhenNoServerAnswers()
        {
            // Binding to port 0 lets the system choose a free port. Stopping the listener leaves
            // that port closed, so the fetch is refused and GetTxt gives the empty string.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.Equal("", Fetch("http://127.0.0.1:" + port + "/Updater19.txt"));
        }

        [Fact]
        public void GetValueAfterRules()
        {
            // The value starts after the space that follows the key and ends at the next
            // whitespace. In the third case, " b" is left off while the quotes are kept.
            Assert.Equal("1.2.3", GetLastUpdate.GetValueAfter("x\nProductVersion = 1.2.3\nmore", "ProductVersion ="));
            // Whitespace is needed before the key, so the key at the very start is not found.
            Assert.Equal("0", GetLastUpdate.GetValueAfter("ProductVersion = 1.2.3", "ProductVersion ="));
            // Quotes stay.
            Assert.Equal("\"2.0\"", GetLastUpdate.GetValueAfter("a ProductVersion = \"2.0\" b", "ProductVersion ="));
        }
    }
}
