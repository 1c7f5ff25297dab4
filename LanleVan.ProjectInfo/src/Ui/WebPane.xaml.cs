/*
 * Hosts a WebView2 browser inside a WPF Grid through a WindowsFormsHost. When the pane becomes
 * visible, Start creates the browser hidden, waits for one environment shared by the whole
 * process, locks down its settings and navigates to Page under HostName. OnResource answers every
 * request to that host from PageFiles or the cover file. When the page posts "ready", the pane
 * sends the first payload and swaps its other children out for the browser; after that,
 * SchedulePush sends Payload again following a 150 ms pause. Any failure runs Fail, which brings
 * the children back and counts toward a per-process limit beyond which no pane starts a browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Dalnoro.FeatureKit.Ui;
using LanleVan.ProjectInfo.Web;
using Application = System.Windows.Application;
using Stream = System.IO.Stream;

namespace LanleVan.ProjectInfo.Ui
{
    /// <summary>
    /// A pane that draws a page over WebView2, with the built-in right-click menu refused. The
    /// browser is made on first show; Payload is re-read on every push. The host serves its own
    /// pages and the cover image through a request filter, and navigation elsewhere is refused.
    /// When the browser fails, the pane's own WPF children come back.
    /// </summary>
    public sealed class WebPane : Grid
    {
        /// <summary>No DNS entry behind it — the filter only serves these pages.</summary>
        public const string HostName = "projectinfo.local";

        /// <summary>
        /// Guards the creation of sEnvTask, so panes starting together share one environment and
        /// one profile folder.
        /// </summary>
        static readonly object sEnvGate = new object();

        static Task<CoreWebView2Environment> sEnvTask;

        /// <summary>
        /// 20000 ms, reported as 20 s in the timeout message.
        /// </summary>
        const int EnvWaitMs = 20000;

        const int MaxFailuresInProcess = 3;

        /// <summary>
        /// Counts Fail calls across every pane in the process. Neither this count nor sGivenUp is
        /// ever reset, so giving up lasts until the process exits.
        /// </summary>
        static int sFailures;
        static bool sGivenUp;

        WebView2 mWeb;

        System.Windows.Forms.Integration.WindowsFormsHost mHost;

        /// <summary>
        /// True while Start is awaiting, so another IsVisibleChanged during those awaits does not
        /// create a second browser.
        /// </summary>
        bool mStarting;

        /// <summary>
        /// Set only by the page's "ready" message and cleared by Fail and Release. It gates every
        /// push.
        /// </summary>
        bool mPageReady;
        /// <summary>
        /// Once set, this pane never starts a browser again.
        /// </summary>
        bool mFailed;

        readonly System.Windows.Threading.DispatcherTimer mPushTimer;

        /// <summary>
        /// Children hidden by ShowWeb, kept so Fail can make them visible again.
        /// </summary>
        readonly List<UIElement> mFallback = new List<UIElement>();

        public static bool Disabled { get; set; }

        /// <summary>The page to load under the host; while it is empty no browser is started.</summary>
        public string Page { get; set; } = "";

        public WebPane()
        {
            // Used as a one-shot timer: the Tick handler stops it before pushing.
            mPushTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(150),
            };
            mPushTimer.Tick += (s, e) => { mPushTimer.Stop(); PushNow(); };

            // Start runs every time the pane becomes visible; its guards make repeat calls return
            // at once.
            this.IsVisibleChanged += (s, e) => { if (this.IsVisible) Start(); };

            // Only the timer stops on unload, so no push fires after the pane leaves the tree; the
            // browser itself is released only by Release or Fail.
            this.Unloaded += (s, e) => mPushTimer.Stop();
        }

        /// <summary>The current payload as a single JSON object.</summary>
        public Func<string> Payload { get; set; }

        /// <summary>An absolute image path the page's /cover endpoint serves, or null when this
        /// pane needs no cover image.</summary>
        public Func<string> CoverPath { get; set; }

        /// <summary>A message the page posted with postMessage().</summary>
        public event EventHandler<string> Message;

        /// <summary>The page reported ready and the browser is now shown.</summary>
        public event EventHandler WebShown;

        /// <summary>Raised when this pane's browser has broken and the fallback UI takes over.</summary>
        public event EventHandler<Exception> WebFailed;

        public bool IsWebShown { get; private set; }

        /// <summary>The WebView2's core page, once a process is up.</summary>
        public CoreWebView2 Core => mWeb?.CoreWebView2;

        /// <summary>The per-process failure count behind the fallback.</summary>
        public static string ProcessState =>
            "failures=" + sFailures + " givenUp=" + sGivenUp;

        /// <summary>Debounces pushes, which pile up on a selection change.</summary>
        public void SchedulePush()
        {
            // Pushes before "ready" are dropped; the ready handler sends the current payload
            // anyway.
            if (!mPageReady)
            {
                return;
            }

            // Stop then Start restarts the interval, so a burst of calls less than 150 ms apart
            // becomes one push, 150 ms after the last call.
            mPushTimer.Stop();
            mPushTimer.Start();
        }

        void PushNow()
        {
            try
            {
                if (!mPageReady || mWeb?.CoreWebView2 == null || Payload == null)
                {
                    return;
                }

                // Payload is read at this moment, so the latest data is sent. Any exception here
                // goes to Fail and tears down the browser.
                mWeb.CoreWebView2.PostWebMessageAsJson(Payload());
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        }

        async void Start()
        {
            if (Disabled || sGivenUp || mFailed || mStarting || mWeb != null || Page.Length == 0)
            {
                return;
            }

            mStarting = true;
            try
            {
                // The control and host exist before the environment does; the host stays Hidden
                // until ShowWeb.
                mWeb = new Microsoft.Web.WebView2.WinForms.WebView2 { Dock = System.Windows.Forms.DockStyle.Fill };
                mHost = new System.Windows.Forms.Integration.WindowsFormsHost
                {
                    Child = mWeb,
                    Visibility = Visibility.Hidden, // the page shows on its first "ready"
                };
                WinFormsHostDpi.CreateContainerInThreadContext(mHost);
                this.Children.Add(mHost);

                var envTask = Environment();
                // If the delay finishes first, Start throws and the pane fails after 20 s. The
                // shared environment task keeps running and may still be used by later panes.
                if (await Task.WhenAny(envTask, Task.Delay(EnvWaitMs)) != envTask)
                {
                    throw new TimeoutException("the WebView2 environment did not come within " +
                        (EnvWaitMs / 1000) + " s");
                }

                // Awaiting the finished task rethrows its exception, which lands in Fail.
                var env = await envTask;
                await mWeb.EnsureCoreWebView2Async(env);

                var core = mWeb.CoreWebView2;

                core.Settings.AreDefaultContextMenusEnabled = false;
                core.Settings.AreDevToolsEnabled = false;
                core.Settings.IsStatusBarEnabled = false;
                core.Settings.IsZoomControlEnabled = false;
                // Only requests under this host reach OnResource.
                core.AddWebResourceRequestedFilter("https://" + HostName + "/*",
                    CoreWebView2WebResourceContext.All);
                core.WebResourceRequested += OnResource;
                core.WebMessageReceived += OnMessage;
                core.ProcessFailed += (s, e) => Fail(new InvalidOperationException(
                    "the browser process failed: " + e.ProcessFailedKind));
                core.NavigationStarting += (s, e) =>
                {
                    if (!e.Uri.StartsWith("https://" + HostName + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        e.Cancel = true;
                    }
                };
                // Marking the request handled without supplying a window suppresses pop-ups.
                core.NewWindowRequested += (s, e) => e.Handled = true;

                core.Navigate("https://" + HostName + "/" + Page);
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
            finally
            {
                // Cleared even after a failure; from then on, mFailed is what stops further
                // attempts.
                mStarting = false;
            }
        }

        static Task<CoreWebView2Environment> Environment()
        {
            lock (sEnvGate)
            {
                // A task that is still running or has succeeded is reused; only a missing, faulted
                // or canceled one is created again.
                if (sEnvTask == null || sEnvTask.IsFaulted || sEnvTask.IsCanceled)
                {
                    // Each process gets its own profile folder; those left by earlier processes
                    // are deleted.
                    string root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        "EvroVo", "WebView2");
                    // The folder name includes the process id, so each process keeps its own
                    // profile.
                    string profile = Path.Combine(root, "pi_p" + System.Diagnostics.Process.GetCurrentProcess().Id);
                    try
                    {
                        if (System.IO.Directory.Exists(root))
                        {
                            foreach (string d in System.IO.Directory.GetDirectories(root, "pi_p*"))
                            {
                                if (!string.Equals(d, profile, StringComparison.OrdinalIgnoreCase))
                                {
                                    // A folder that cannot be deleted, such as one still in use,
                                    // is skipped silently.
                                    try { System.IO.Directory.Delete(d, recursive: true); } catch { }
                                }
                            }
                        }
                    }
                    catch { }

                    System.IO.Directory.CreateDirectory(profile);
                    sEnvTask = CoreWebView2Environment.CreateAsync(userDataFolder: profile);
                }

                return sEnvTask;
            }
        }

        void OnMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string msg;
            try
            {
                // This call throws when the message is not a string; such messages are ignored.
                msg = e.TryGetWebMessageAsString();
            }
            catch
            {
                return;
            }

            // Every "ready" pushes the current payload, while ShowWeb acts only the first time
            // because of IsWebShown.
            if (msg == "ready")
            {
                mPageReady = true;
                PushNow();
                ShowWeb();
            }
            else if (msg != null)
            {
                Message?.Invoke(this, msg);
            }
        }

        void ShowWeb()
        {
            if (mHost == null || IsWebShown)
            {
                return;
            }

            mFallback.Clear();
            foreach (UIElement child in this.Children)
            {
                // Only children that are visible right now are collected, so children hidden
                // before this stay hidden when Fail restores the list.
                if (!ReferenceEquals(child, mHost) && child.Visibility == Visibility.Visible)
                {
                    mFallback.Add(child);
                    child.Visibility = Visibility.Collapsed;
                }
            }

            mHost.Visibility = Visibility.Visible;
            IsWebShown = true;
            WebShown?.Invoke(this, EventArgs.Empty);
        }

        void OnResource(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            try
            {
                var uri = new Uri(e.Request.Uri);
                string path = uri.AbsolutePath.TrimStart('/');

                byte[] bytes = null;
                string type = "text/plain";
                // The cover is read from disk on every request, and no-store stops the browser
                // from caching it, so a changed cover shows on the next request.
                if (path == "cover")
                {
                    string p = CoverPath?.Invoke();
                    if (p != null && File.Exists(p))
                    {
                        bytes = File.ReadAllBytes(p);
                        type = ImageType(p);
                    }
                }
                else
                {
                    bytes = PageFiles.Get(path);
                    type = PageFiles.ContentType(path);
                }

                var env = mWeb.CoreWebView2.Environment;
                // A missing cover file and an unknown page file both produce a 404.
                e.Response = bytes == null
                    ? env.CreateWebResourceResponse(null, 404, "Not Found", "")
                    : env.CreateWebResourceResponse(new MemoryStream(bytes), 200, "OK",
                        "Content-Type: " + type + "\r\nCache-Control: no-store");
            }
            catch (Exception ex)
            {
                // Errors here are only written to debug output; they do not fail the pane.
                System.Diagnostics.Debug.WriteLine("WebPane resource: " + ex.Message);
            }
        }

        static string ImageType(string path)
        {
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                // Any other extension, including none, is served as JPEG.
                default: return "image/jpeg";
            }
        }

        void Fail(Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("WebPane " + Page + ": " + ex);
            mFailed = true;
            mPageReady = false;
            IsWebShown = false;
            sFailures++;
            // For example, the third failure in the process, in any pane, sets sGivenUp; a missing
            // WebView2 runtime sets it at once.
            if (sFailures >= MaxFailuresInProcess ||
                ex is Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException)
            {
                sGivenUp = true; // the panes keep their WPF UI for the rest of the process
            }

            // Teardown errors are swallowed so that the fields below are still cleared and
            // WebFailed is still raised.
            try
            {
                foreach (UIElement child in mFallback)
                {
                    child.Visibility = Visibility.Visible;
                }
                mFallback.Clear();

                if (mHost != null)
                {
                    this.Children.Remove(mHost);
                    // Detaches the WebView2 from the host before both are disposed.
                    mHost.Child = null;
                    mHost.Dispose();
                }
                mWeb?.Dispose();
            }
            catch
            {
            }
            mHost = null;
            mWeb = null;

            WebFailed?.Invoke(this, ex);
        }

        /// <summary>Releases the browser process — called when the window closes.</summary>
        public void Release()
        {
            // Unlike Fail, this does not set mFailed, count a failure or restore the hidden
            // children. A later visibility change can therefore start a new browser.
            mPushTimer.Stop();
            mPageReady = false;
            IsWebShown = false;
            try
            {
                if (mHost != null)
                {
                    this.Children.Remove(mHost);
                    mHost.Child = null;
                    mHost.Dispose();
                }

                mWeb?.Dispose();
            }
            catch
            {
            }

            mHost = null;
            mWeb = null;
        }
    }
}
