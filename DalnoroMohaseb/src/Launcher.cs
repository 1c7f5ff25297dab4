using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dalnoro.FeatureKit.Host;
using Dalnoro.FeatureKit.Ui;
using ETABSv1;
using LanleVan.ModernMenu;
using LanleVan.ModernMenu.Model;

namespace DalnoroMohaseb
{
    /// <summary>
    /// What cPlugin.Main starts: keeps the model, opens the project record, builds the menu model with a
    /// command per feature and shows the classic bar or the modern strip, as the ModernMenu setting asks.
    /// </summary>
    public static class Launcher
    {
        public const string Product = "DalnoroMohaseb";

        static cPluginCallback callback;
        static ClassicBar classic;
        // Kept as IDisposable so that only AttachModern names the WPF strip's types.
        static IDisposable modern;
        static BusyBanner banner;

        public static FeatureHost Host { get; private set; }
        public static MenuModel Menu { get; private set; }
        public static IWin32Window Owner { get; private set; }

        /// <summary>The bar on show, for the host and the tests; null while the modern strip is shown.</summary>
        public static ClassicBar Classic => classic;

        public static void Start(cSapModel sapModel, cPluginCallback pluginCallback) =>
            Start(sapModel, pluginCallback, new SettingsFile(SettingsFile.DefaultPath));

        public static void Start(cSapModel sapModel, cPluginCallback pluginCallback, SettingsFile settings)
        {
            // A second call while a menu is up closes the old one first, which finishes the old call.
            Close();
            callback = pluginCallback;
            // The controls on save and analysis are switched off again at every start, as the setting's note says.
            if (settings.Read("DoControlsOnSaveAndAnalysisCheckBox", false))
            {
                settings.Set("DoControlsOnSaveAndAnalysisCheckBox", false);
                settings.Save();
            }
            Dalnoro.BLL.CurrentModel.SapModel = sapModel;
            var owner = new HostWindow(MainWindow());
            Owner = owner.Handle == IntPtr.Zero ? null : owner;
            Host = new FeatureHost(sapModel, ProjectStore.Open(sapModel.GetModelFilename(true)), settings) { Owner = Owner };
            Menu = BuildMenu();
            ApplyMenuStyle(settings.Read("ModernMenu", false));
            if (settings.Read("CheckUpdatesOnStart", true)) CheckForUpdate();
        }

        /// <summary>One menu model for both bars: the brand entry, then the features, each command opening its feature.</summary>
        static MenuModel BuildMenu()
        {
            var model = new MenuModel();
            MenuNode Node((string Id, string Caption, Func<IDalnoroFeature> Create) c) =>
                new MenuNode(c.Id, c.Caption, null, null, true, true, false, false, false, false, null);
            model.Add(new MenuSection("brand", Product, Commands.All.Where(c => c.Id == "settings").Select(Node).ToList()));
            model.Add(new MenuSection("features", "کنترل‌ها", Commands.All.Where(c => c.Id != "settings").Select(Node).ToList()));
            foreach (var c in Commands.All)
                model.Handle(c.Id, () => Open(c.Caption, c.Create));
            return model;
        }

        /// <summary>Opens a feature's window under the busy banner; a failure is logged and told as a notice.</summary>
        static void Open(string caption, Func<IDalnoroFeature> create) =>
            RunBusy.Run(busy => Busy(busy, caption), () => create().Open(Host, Owner), ex =>
            {
                Host.LogError(ex, caption);
                Host.Notify(caption, "باز کردن پنجره ناموفق بود: " + ex.Message, true);
            });

        /// <summary>Shows the modern strip or the classic bar; the other one is closed without finishing the plug-in.</summary>
        public static void ApplyMenuStyle(bool modernMenu)
        {
            var oldClassic = classic;
            var oldModern = modern;
            classic = null;
            modern = null;
            if (oldClassic != null && !oldClassic.IsDisposed) oldClassic.Close();
            oldModern?.Dispose();
            if (modernMenu && TryModern()) return;
            classic = new ClassicBar(Menu);
            var bar = classic;
            bar.FormClosed += (s, e) => { if (classic == bar) { classic = null; Finish(); } };
            if (Owner != null) bar.Show(Owner); else bar.Show();
        }

        /// <summary>The modern strip on the host's main window; false (and the classic bar) where it cannot be shown.</summary>
        static bool TryModern()
        {
            try
            {
                AttachModern();
                return true;
            }
            catch (Exception ex)
            {
                Host.LogError(ex, "ModernMenu");
                Host.Notify(Product, "منوی مدرن نمایش داده نشد؛ منوی کلاسیک باز شد.", true);
                return false;
            }
        }

        static void AttachModern()
        {
            LanleVan.ModernMenu.Stage.MenuStage.Ready();
            var callbacks = new ModernMenuCallbacks
            {
                Log = (ex, context) => Host.LogError(ex, context),
                Note = text => Trace.WriteLine(text, "ModernMenu"),
                SwitchToClassic = () =>
                {
                    Host.Settings.Set("ModernMenu", false);
                    Host.Settings.Save();
                    ApplyMenuStyle(false);
                },
            };
            var controller = new ModernMenuController(Menu, callbacks);
            modern = controller;
            controller.Attach(Owner.Handle, LanleVan.ModernMenu.Hosting.StripHost.DefaultStripRect(Owner.Handle));
        }

        /// <summary>Shows or hides the busy banner in the BusyBannerStyle look, anchored to the host window.</summary>
        static void Busy(bool busy, string text)
        {
            try
            {
                if (busy) ShowBanner(text); else banner?.Hide();
            }
            catch (Exception ex)
            {
                // The banner is WPF; where it cannot be drawn the work goes on without it.
                Host.LogError(ex, "BusyBanner");
            }
        }

        static void ShowBanner(string text)
        {
            if (banner == null) banner = new BusyBanner(Host.Settings.Read("BusyBannerStyle", "light"), Host.LogError);
            banner.Show(text, Owner?.Handle ?? IntPtr.Zero);
        }

        /// <summary>Asks for the latest version in the background and tells of a newer one.</summary>
        static void CheckForUpdate()
        {
            // The answer is told on this, the host's UI thread, through a control made here.
            var ui = new Control();
            _ = ui.Handle;
            var host = Host;
            Task.Run(() => ZGetLastUpdate.GetLastUpdate.GetTxt().Result).ContinueWith(t => ui.BeginInvoke((Action)(() =>
            {
                ui.Dispose();
                if (t.IsFaulted || !Version.TryParse(t.Result, out var latest)) return;
                if (latest <= typeof(Launcher).Assembly.GetName().Version) return;
                host.Notify(Product, "نسخه جدید " + latest + " آماده دریافت است.", false);
            })));
        }

        /// <summary>Closes the menu on show; the plug-in call then finishes.</summary>
        public static void Close()
        {
            var oldModern = modern;
            modern = null;
            if (oldModern != null) { oldModern.Dispose(); Finish(); }
            if (classic != null && !classic.IsDisposed) classic.Close();
            try { banner?.Dispose(); } catch (Exception ex) { Host?.LogError(ex, "BusyBanner"); }
            banner = null;
        }

        static void Finish()
        {
            var c = callback;
            callback = null;
            c?.Finish(0);
        }

        /// <summary>The host's main window: the process's main window, or the first open form of an in-process host.</summary>
        static IntPtr MainWindow()
        {
            var hwnd = Process.GetCurrentProcess().MainWindowHandle;
            if (hwnd == IntPtr.Zero && Application.OpenForms.Count > 0) hwnd = Application.OpenForms[0].Handle;
            return hwnd;
        }

        sealed class HostWindow : IWin32Window
        {
            public HostWindow(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
