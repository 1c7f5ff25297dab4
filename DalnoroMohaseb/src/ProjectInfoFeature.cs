using System.Windows.Forms;
using Dalnoro.FeatureKit.Host;
using Dalnoro.FeatureKit.Ui;
using LanleVan.ProjectInfo.Ui;
using LanleVan.ProjectInfo.ViewModel;

namespace DalnoroMohaseb
{
    /// <summary>The project-information window (LanleVan.ProjectInfo) over the project record and the model.</summary>
    public sealed class ProjectInfoFeature : IDalnoroFeature
    {
        /// <summary>The new window always opens from this entry, whatever the ModernProjectInfo setting says.</summary>
        public const string Caption = Texts.BetaMenuText;

        public void Open(IFeatureHost host, IWin32Window owner)
        {
            var featureHost = (FeatureHost)host;
            var projectHost = new ProjectInfoHost(featureHost);
            var vm = new ProjectInfoViewModel(projectHost);
            var body = new ProjectInfoBody { ViewModel = vm };
            var shell = new HostShell(body, Texts.WindowTitle, new System.Drawing.Size(1400, 820));
            // The view model closes the window after OK, Cancel or a save; closing the window itself asks the
            // view model first, which may keep it open (unsaved changes, "بازگشت").
            bool closing = false, asking = false;
            // Deleting and importing change the shared record at once; when the window closes with them
            // unsaved, the record kept beside the model is read back, so no other part saves them later.
            void Discard()
            {
                if (vm.IsDirty) projectHost.ReloadFromModel();
            }
            vm.CloseRequested += (s, saved) => { closing = true; Discard(); if (!asking) shell.Close(); };
            vm.ClassicRequested += (s, e) =>
            {
                closing = true;
                Discard();
                shell.Close();
                featureHost.Notify(Texts.WindowTitle, "پنجره کلاسیک اطلاعات پروژه بخشی از این برنامه نیست.", false);
            };
            shell.FormClosing += (s, e) =>
            {
                if (closing) return;
                asking = true;
                try { e.Cancel = !vm.Cancel(); }
                finally { asking = false; }
            };
            shell.FormClosed += (s, e) => body.ReleaseWeb();
            if (owner != null) shell.Show(owner); else shell.Show();
        }
    }
}
