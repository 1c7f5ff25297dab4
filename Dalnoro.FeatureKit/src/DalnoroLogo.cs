using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>The product icon, read from this assembly's resources and shared by every
    /// window that wears it.</summary>
    public static class DalnoroLogo
    {
        public const string ResourceName = "Dalnoro.FeatureKit.DalnoroLogo.ico";

        private static Icon sIcon;

        /// <summary>Read once and shared. The consumers never dispose it (WinForms forms do not
        /// own an <see cref="Icon"/> they were handed, and disposing a shared one would break the
        /// next window), so the GDI handle lives as long as the process.</summary>
        public static Icon Icon
        {
            get
            {
                // There is no lock; two threads arriving first could each create an icon, and the
                // last one stored wins.
                if (sIcon != null) return sIcon;
                using (Stream stream = typeof(DalnoroLogo).Assembly.GetManifestResourceStream(ResourceName))
                {
                    // A missing resource returns null without caching, so every later call
                    // searches again.
                    if (stream == null) return null;
                    sIcon = new Icon(stream);
                }
                return sIcon;
            }
        }

        /// <summary>Stamp a form with the icon and make sure it is shown.</summary>
        public static void Apply(Form form)
        {
            Icon icon = Icon;
            // Without the icon resource the form keeps its default icon.
            if (form == null || icon == null) return;
            form.Icon = icon;
            form.ShowIcon = true;
        }
    }
}
