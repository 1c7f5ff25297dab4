/*
 * Drives the plug-in entry point, Launcher.Start, with a file-backed model opened from a small
 * JSON model in a temp folder of its own, plus a settings file in that folder. The update check at
 * start is turned off unless a test turns it on. The tests cover the project record kept beside
 * the model and read at the next start, notices and the error log, a menu command reaching its
 * feature, and the update notice. Dispose closes the launcher and every open form and deletes the
 * folder. The collection attribute keeps these tests from running in parallel with other classes
 * in "update settings", since one test changes the shared update URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalnoroMohaseb;
using ETABSv1;
using Tests.Parts;
using Xunit;

namespace Tests.Start
{
    /// <summary>The start as ETABS drives it: cPlugin.Main over a model file, in a folder of its own.</summary>
    [Collection("update settings")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Records the value passed to Finish; it stays null until the plug-in call finishes.
        /// </summary>
        sealed class Callback : cPluginCallback
        {
            public int? Finished;
            public void Finish(int iVal) => Finished = iVal;
        }

        readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        readonly string modelPath;
        readonly SettingsFile settings;

        public StartTests()
        {
            Directory.CreateDirectory(dir);
            modelPath = Path.Combine(dir, "Tower.json");
            // The model is called Tower, so the project record is expected at Tower plus
            // ProjectStore.Extension in the same folder.
            File.WriteAllText(modelPath, "{ \"units\": \"kN_m_C\", \"stories\": [ { \"name\": \"Story1\", \"height\": 3.2 } ] }");
            settings = new SettingsFile(Path.Combine(dir, "settings.json"));
            settings.Set("CheckUpdatesOnStart", false);
        }

        public void Dispose()
        {
            Launcher.Close();
            // Lets queued window messages run before the remaining forms are closed and the folder
            // is deleted.
            Application.DoEvents();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            Directory.Delete(dir, true);
        }

        Callback Start()
        {
            cSapModel model = new SapModelFile();
            // The asserts treat 0 from OpenFile as a successful open.
            Assert.Equal(0, model.File.OpenFile(modelPath));
            var callback = new Callback();
            Launcher.Start(model, callback, settings);
            return callback;
        }

        [Fact]
        public void TheRecordIsKeptBesideTheModelAndReadAtTheNextStart()
        {
            settings.Set("DoControlsOnSaveAndAnalysisCheckBox", true);
            var first = Start();
            // The controls on save are switched off again at every start.
            Assert.False(new SettingsFile(settings.FilePath).Read("DoControlsOnSaveAndAnalysisCheckBox", true));
            Assert.NotNull(Launcher.Classic);
            Assert.True(Launcher.Host.ProjectBehavesAsEd5);
            Launcher.Host.SetValue("PhroXCbx", "1.2");
            Launcher.Host.SetValue("Eq2800RevisionNoCbx", "استاندارد 2800 - ویرایش 4");
            // Writes the two values into the record beside the model.
            Launcher.Host.Flush("test");
            Assert.True(File.Exists(Path.Combine(dir, "Tower" + ProjectStore.Extension)));

            // Closing the menu finishes the plug-in call.
            Launcher.Classic.Close();
            Assert.Equal(0, first.Finished);

            // On the first start, with no record, ProjectBehavesAsEd5 is true. On the next start,
            // after the record with these values was written, it reads the value back and reports
            // false.
            Start();
            Assert.Equal("1.2", Launcher.Host.GetValue("PhroXCbx"));
            Assert.False(Launcher.Host.ProjectBehavesAsEd5);
        }

        [Fact]
        public void ANoticeIsAToastInTheSetCornerAndAnErrorGoesToTheLog()
        {
            settings.Set("ToastCorner", "TL");
            Start();
            Launcher.Host.Notify("عنوان", "متن", true);
            var toast = Application.OpenForms.OfType<Toast>().Single(t => t.Body == "متن");
            Assert.True(toast.Warn);
            var area = Screen.PrimaryScreen.WorkingArea;
            // With the corner set to "TL", the toast's top-left lies in the upper-left quarter of
            // the primary screen's working area.
            Assert.True(toast.Left < area.Left + area.Width / 2 && toast.Top < area.Top + area.Height / 2);

            Launcher.Host.LogError(new InvalidOperationException("boom"), "reading the model");
            string log = File.ReadAllText(Launcher.Host.LogPath);
            Assert.Contains("reading the model", log);
            Assert.Contains("boom", log);
        }
    
        /// <summary>
        /// Polls up to 600 times, 50 ms apart, so about 30 seconds. DoEvents lets UI-thread work,
        /// such as a toast from the background check, go ahead. Returns null on timeout so that the
        /// caller's NotNull fails.
        /// </summary>
        static T WaitFor<T>(Func<T> find) where T : class
        {
            for (int i = 0; i < 600; i++)
            {
                Application.DoEvents();
                var found = find();
                if (found != null) return found;
                System.Threading.Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void AClassicMenuCommandReachesItsFeatureAndAFailureIsTold()
        {
            Start();
            // Menu items are looked up by their Name, so renaming "brand" or "settings" breaks
            // this lookup.
            var brand = (ToolStripMenuItem)Launcher.Classic.Strip.Items["brand"];
            brand.ShowDropDown();
            var command = brand.DropDownItems["settings"];
            Assert.Equal(SettingsFeature.Caption, command.Text);
            command.PerformClick();

            // The settings window is WPF, which this machine lacks: the command says so and logs why.
            var toast = Application.OpenForms.OfType<Toast>().Single(t => t.Title == SettingsFeature.Caption);
            Assert.True(toast.Warn);
            Assert.Contains(SettingsFeature.Caption, File.ReadAllText(Launcher.Host.LogPath));
        }

        [Fact]
        public void TheUpdateCheckAtStartTellsOfANewerVersion()
        {
            // The update URL is a static setting shared by every test, so it is saved here and
            // restored in finally, even if the test fails.
            var before = ZGetLastUpdate.My.MySettings.Default.UpdateUrl;
            // The local server answers with a version far higher than the running one, so the
            // check at start reports it in a toast.
            using (var server = new LocalServer("Updater\nProductVersion = 99.1.0\n"))
                try
                {
                    ZGetLastUpdate.My.MySettings.Default.UpdateUrl = server.Url;
                    settings.Set("CheckUpdatesOnStart", true);
                    Start();
                    Assert.NotNull(WaitFor(() => Application.OpenForms.OfType<Toast>().FirstOrDefault(t => t.Body.Contains("99.1.0"))));
                }
                finally { ZGetLastUpdate.My.MySettings.Default.UpdateUrl = before; }
        }
    }
}
