using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanleVan.ProjectInfo.ViewModel;

// WebView2 panes: the preview and review panes live in an embedded page (assets are embedded
// resources), driven by one typed JSON payload per pane.

namespace LanleVan.ProjectInfo.Web
{
    /// <summary>
    /// Serves the pane pages' assets by bare file name from the embedded "LanleVan.ProjectInfo.web."
    /// resources.
    /// </summary>
    public static class PageFiles
    {
        public static byte[] Get(string name)
        {
            // Only a bare file name is accepted: any slash, backslash or ".." returns null before
            // a resource name is built, so a page request cannot name a resource outside the web
            // prefix.
            if (string.IsNullOrEmpty(name) || name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0 || name.Contains("..")) return null;
            using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream("LanleVan.ProjectInfo.web." + name))
            {
                // Null means no such embedded resource; callers get null for both a rejected name
                // and a missing one.
                if (input == null) return null;
                using (var output = new MemoryStream()) { input.CopyTo(output); return output.ToArray(); }
            }
        }

        /// <summary>
        /// Matched by ordinal suffix, so ".HTML" or an unknown extension falls back to text/plain.
        /// </summary>
        public static string ContentType(string name) =>
            name.EndsWith(".html", StringComparison.Ordinal) ? "text/html; charset=utf-8" :
            name.EndsWith(".css", StringComparison.Ordinal) ? "text/css; charset=utf-8" :
            name.EndsWith(".js", StringComparison.Ordinal) ? "text/javascript; charset=utf-8" : "text/plain";
    }

    /// One JSON blob per pane page - the page owns rendering, so the host carries
    /// no HTML strings.
    public static class PanePayload
    {
        public const string PreviewPage = "preview.html";
        public const string ReviewPage = "review.html";

        public static string Preview(ProjectInfoViewModel vm)
        {
            var page = new JObject
            {
                ["title"] = vm.PreviewTitle, ["client"] = vm.PreviewClient, ["consultant"] = vm.PreviewConsultant,
                ["heading"] = "مشخصات کلی پروژه", ["parameter"] = "پارامتر", ["value"] = "مقدار",
                ["hasImage"] = vm.PreviewImagePath != null,
                ["printedText"] = vm.PrintedText,
            };
            var rows = new JArray(vm.Preview.Select(r => new JObject { ["label"] = r.Label, ["value"] = r.Value, ["key"] = r.Key }));
            // "count" mirrors vm.Preview.Count and so always equals the length of "rows".
            return new JObject
            {
                ["type"] = "preview",
                ["page"] = page,
                ["rows"] = rows,
                ["count"] = vm.Preview.Count
            }.ToString(Formatting.None);
        }

        public static string Review(ProjectInfoViewModel vm) => new JObject
        {
            ["type"] = "review",
            ["items"] = new JArray(vm.Review.Select(i => new JObject { ["level"] = i.Level, ["title"] = i.Title, ["text"] = i.Text, ["key"] = i.Key })),
            ["count"] = vm.ReviewCount
        }.ToString(Formatting.None);

        /// Jump targets travel as "jump|<key>" on the pane message channel.
        public static string JumpKey(string message) =>
            message != null && message.StartsWith("jump|", StringComparison.Ordinal) && message.Length > 5 ? message.Substring(5) : null;
    }
}
