using System;
using System.Globalization;
using System.IO;

namespace Dalnoro.FeatureKit.Report
{
    // The published report's file name, and where it goes.
    public static class ReportPath
    {
        public const int MaxPath = 259;

        /// <summary>
        /// <c>dir\name (Reports)\name (tag)\name_yyyy-MM-dd_HH-mm-ss_tag.ext</c> beside the model,
        /// with its folders made; null when even the shortened name cannot fit <see cref="MaxPath"/>.
        /// </summary>
        public static string TryBuild(string modelPath, string tag, string ext, DateTime now)
        {
            // A bare file name has no directory part, so the report goes under the current
            // directory.
            string dir  = Path.GetDirectoryName(modelPath) ?? ".";
            // The file name: the model's own name, the moment of the run and the feature tag.
            string name = Path.GetFileNameWithoutExtension(modelPath);
            // Invariant culture keeps the stamp in Latin digits and the Gregorian calendar
            // whatever the machine's locale. Hyphens and an underscore are used because colons are
            // not allowed in Windows file names.
            string stamp = now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
            // Accepts the extension with or without its leading dot: "pdf" and ".pdf" both give
            // ".pdf".
            string suffix = "." + ext.TrimStart('.');
            string Combine(string n) =>
                Path.Combine(dir, n + " (Reports)", n + " (" + tag + ")", n + "_" + stamp + "_" + tag + suffix);
            // A long model name is shortened, never below eight characters, until the path fits
            // MaxPath with room left for an .html sibling of the same name.
            int slack = Math.Max(0, ".html".Length - suffix.Length);
            // The model name appears three times in the path, so each character dropped shortens
            // it by three.
            while (Combine(name).Length + slack > MaxPath && name.Length > 8)
                name = name.Substring(0, name.Length - 1);
            string path = Combine(name);
            // Still too long at eight characters: the caller asks for a place instead.
            if (path.Length + slack > MaxPath) return null;
            // Creates both nested folders, "(Reports)" and the tagged one beneath it. It does
            // nothing if they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}
