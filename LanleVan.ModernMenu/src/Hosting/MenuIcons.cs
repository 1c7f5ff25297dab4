using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>The node pictures as PNG bytes, for the WPF rows.</summary>
    public static class MenuIcons
    {
        /// <summary>The picture encoded as PNG, or null when there is none.</summary>
        public static byte[] Png(Image icon)
        {
            if (icon == null) return null;
            using (var ms = new MemoryStream())
            {
                // One Image may be shared by both bars, and GDI+ images are not safe to use from two
                // threads at once.
                lock (icon) icon.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
