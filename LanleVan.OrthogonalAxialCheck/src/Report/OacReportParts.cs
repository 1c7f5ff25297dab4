using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

// The check's own report path and mixed text, from OacReport.cs. The kit's ReportPath and Mixed/Seg
// (Dalnoro.FeatureKit.Report, .Report.Word) stand for them in the build; this file stays out of it.
namespace LanleVan.OrthogonalAxialCheck.Report
{
    // The published report's file name, and where it goes.
    public static class OacReportPath
    {
        // Every published file name carries this tag, so a generated report is recognisable
        // among the model's own files at a glance.
        public const string Tag = "OrthogonalAxialCheck";

        public const int MaxPath = 259;

        public static string Build(string modelPath, string ext, DateTime now)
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
                Path.Combine(dir, n + " (Reports)", n + " (" + Tag + ")", n + "_" + stamp + "_" + Tag + suffix);
            // A long model name is shortened, never below eight characters, until the path fits
            // MaxPath with room left for an .html sibling of the same name.
            int slack = Math.Max(0, ".html".Length - suffix.Length);
            // The model name appears three times in the path, so each character dropped shortens
            // it by three. The loop stops at eight characters even if the path is still longer
            // than MaxPath.
            while (Combine(name).Length + slack > MaxPath && name.Length > 8)
                name = name.Substring(0, name.Length - 1);
            string path = Combine(name);
            // Creates both nested folders, "(Reports)" and the tagged one beneath it. It does
            // nothing if they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }

    public readonly struct Seg
    {
        public Seg(SegKind kind, string value)
        {
            Kind = kind;
            // A null value is stored as an empty string, so Plain and the encoders never see null.
            Value = value ?? "";
        }

        public SegKind Kind { get; }

        public string Value { get; }
    }

    // Text that mixes Persian runs with left-to-right islands and clause references.
    public sealed class Mixed : IEnumerable<Seg>
    {
        readonly List<Seg> _parts = new List<Seg>();

        /// <summary>
        /// Each adder returns the same instance, so segments can be chained in order.
        /// </summary>
        public Mixed T(string s)
        {
            _parts.Add(new Seg(SegKind.Text, s ?? ""));
            return this;
        }

        public Mixed L(string s)
        {
            _parts.Add(new Seg(SegKind.Ltr, s ?? ""));
            return this;
        }

        public Mixed C(string s)
        {
            _parts.Add(new Seg(SegKind.Clause, s ?? ""));
            return this;
        }

        public Mixed Add(Mixed other)
        {
            // Copies the other text's parts into this one. The other Mixed is left as it was.
            _parts.AddRange(other._parts);
            return this;
        }

        /// <summary>
        /// Joins every part's value and drops the kinds, giving text without any isolation markup.
        /// </summary>
        public string Plain => string.Concat(_parts.Select(p => p.Value));

        public IEnumerator<Seg> GetEnumerator() => _parts.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

}
