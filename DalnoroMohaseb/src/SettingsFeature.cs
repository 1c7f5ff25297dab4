using System;
using System.Windows.Forms;
using Dalnoro.FeatureKit.Host;
using LanleVan.SettingsCenter.Model;
using LanleVan.SettingsCenter.Ui;

namespace DalnoroMohaseb
{
    /// <summary>The settings window over the user's settings file; after OK the menu takes the style chosen.</summary>
    public sealed class SettingsFeature : IDalnoroFeature
    {
        public const string Caption = SettingsShell.Caption;

        public void Open(IFeatureHost host, IWin32Window owner)
        {
            var featureHost = (FeatureHost)host;
            var body = new SettingsBody(new SettingsViewModel(new SettingsSession(featureHost.Settings), new SettingsHost(featureHost)));
            var shell = new SettingsShell(body);
            // The window tells the user itself that nothing was saved; the cause goes to the error log.
            body.ApplyFailed += (s, ex) => featureHost.LogError(ex, Caption);
            shell.FormClosed += (s, e) =>
            {
                if (shell.DialogResult == DialogResult.OK && body.LastApply.MenuStyleChange is bool modern)
                    Launcher.ApplyMenuStyle(modern);
            };
            if (owner != null) shell.Show(owner); else shell.Show();
        }
    }
}
