/*
 * Checks ReportPath.TryBuild. It takes a model file path, a tag, an extension and a time and
 * returns a report file path inside a "<model> (Reports)" folder and a "<model> (<tag>)" subfolder
 * beside the model, creating those folders. The second test covers shortening a long model name to
 * fit ReportPath.MaxPath, and a null result with no folders made when nothing fits. Each test uses
 * its own temp folder, removed in finally.
 */
using System;
using System.IO;
using Dalnoro.FeatureKit.Report;
using Xunit;

namespace Tests.FeatureKit
{
    public class ReportPathTests
    {
        /// <summary>
        /// A fixed time keeps the file name predictable: 31 Jan 2024 14:05:09 appears in the name
        /// as 2024-01-31_14-05-09.
        /// </summary>
        static readonly DateTime Now = new DateTime(2024, 1, 31, 14, 5, 9);

        [Fact]
        public void Report_goes_into_the_models_tagged_folder_which_is_made()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fk-path-" + Guid.NewGuid().ToString("N"));
            try
            {
                var path = ReportPath.TryBuild(Path.Combine(dir, "Tower.EDB"), "FloorDeflectionVibration", ".docx", Now);

                Assert.Equal(Path.Combine(dir, "Tower (Reports)", "Tower (FloorDeflectionVibration)",
                    "Tower_2024-01-31_14-05-09_FloorDeflectionVibration.docx"), path);
                Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            }
            finally { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
        }

        [Fact]
        public void A_long_name_is_shortened_and_past_the_limit_there_is_no_path()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fk-path-" + Guid.NewGuid().ToString("N"));
            try
            {
                var longName = new string('m', 90);
                var path = ReportPath.TryBuild(Path.Combine(dir, longName + ".EDB"), "Tag", "pdf", Now);
                // Room is kept for the .html beside the .pdf.
                Assert.True(path.Length + 1 <= ReportPath.MaxPath, path.Length.ToString());
                // Two steps up from the file pass the tag folder and reach the Reports folder,
                // whose name holds the shortened model name.
                var name = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(path)));
                Assert.EndsWith(" (Reports)", name);
                Assert.StartsWith("mmmmmmmm", name);
                Assert.True(name.Length < longName.Length + " (Reports)".Length);

                // A folder so deep that even an eight-letter name cannot fit.
                var deep = Path.Combine(dir, new string('d', 200));
                Assert.Null(ReportPath.TryBuild(Path.Combine(deep, longName + ".EDB"), "Tag", "pdf", Now));
                Assert.False(Directory.Exists(deep));
            }
            finally { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
        }
    }
}
