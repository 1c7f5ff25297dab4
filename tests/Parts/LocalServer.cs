/*
 * A small HTTP responder for tests. A background thread accepts one connection at a time, reads
 * the request once, answers with a fixed 200 response carrying the body, and then closes the
 * connection. The listener binds to port 0, and Url reads the chosen port back after Start.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Parts
{
    /// <summary>Serves one text body to every request on 127.0.0.1 until disposed.</summary>
    internal sealed class LocalServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Thread thread;
        public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/Updater19.txt";

        public LocalServer(string body)
        {
            listener.Start();
            // As a background thread, it does not keep the test process alive.
            thread = new Thread(() =>
            {
                try
                {
                    // The loop has no exit of its own. Stop makes AcceptTcpClient throw, and the
                    // catches below let the thread end quietly.
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var buffer = new byte[4096];
                            // The request is read once and never parsed, so every path and method
                            // gets the same answer.
                            stream.Read(buffer, 0, buffer.Length);
                            var bytes = Encoding.UTF8.GetBytes(body);
                            // Content-Length counts the UTF-8 bytes of the body, not its
                            // characters.
                            var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Dispose() => listener.Stop();
    }
}
