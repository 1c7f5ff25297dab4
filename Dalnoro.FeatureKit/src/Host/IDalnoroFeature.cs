using System.Windows.Forms;

namespace Dalnoro.FeatureKit.Host
{
    /// <summary>One feature of the menu: opening it shows its window owned by the host window.</summary>
    public interface IDalnoroFeature
    {
        void Open(IFeatureHost host, IWin32Window owner);
    }
}
