/*
 * Tests for the project-information view model, driven through the start's own host. Each test
 * copies an example model into a fresh temp folder and opens it with SapModelFile. It opens the
 * project record beside it with ProjectStore and wraps both in a FeatureHost, inside a Host
 * subclass that scripts the user's answers. Fields are edited by key through the view model's
 * indexer, and its commands are run. The tests then check the text shown, the review list, the
 * notices, and what a fresh Open reads back from disk. A value counts as saved only when a newly
 * opened store has it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DalnoroMohaseb;
using ETABSv1;
using KMDataBase;
using LanleVan.ProjectInfo.Host;
using LanleVan.ProjectInfo.Model;
using LanleVan.ProjectInfo.ViewModel;
using LanleVan.ProjectInfo.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ProjectInfo
{
    /// <summary>The project-information window's view model over the start's host, a model and its record beside it.</summary>
    public class ProjectInfoTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, model copy
        /// and record.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pi-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The record file is this path with ProjectStore.Extension in place of .json, as the
        /// refused save below checks.
        /// </summary>
        string ModelPath => Path.Combine(dir, "ThreeStoreyMixed.json");

        /// <summary>A copy of examples/models/ThreeStoreyMixed.json (steel frames and some concrete columns), so the record lands beside the copy.</summary>
        public ProjectInfoTests()
        {
            Directory.CreateDirectory(dir);
            File.Copy(Example(), ModelPath);
        }

        /// <summary>
        /// CallerFilePath is filled in at compile time, so the example is found from the source
        /// tree, not from the build output.
        /// </summary>
        static string Example([CallerFilePath] string here = "") =>
            Path.Combine(Path.GetDirectoryName(here), "..", "..", "examples", "models", "ThreeStoreyMixed.json");

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>The start's host with the user's answers given and the notices kept.</summary>
        sealed class Host : ProjectInfoHost
        {
            public readonly List<string> Notices = new List<string>();
            /// <summary>
            /// Returned by every Confirm, so one flag accepts or declines all questions.
            /// </summary>
            public bool Answer = true;
            /// <summary>
            /// Stay by default, so Cancel on a window with edits keeps it open until a test picks
            /// Discard.
            /// </summary>
            public SaveChoice Choice = SaveChoice.Stay;
            public Host(FeatureHost host) : base(host) { }
            public override void Notify(string title, string text, bool isError) => Notices.Add(text);
            public override bool Confirm(string title, string question) => Answer;
            public override SaveChoice AskSaveChanges() => Choice;
            /// <summary>
            /// Given the labels or choices offered. Returning null acts as a closed dialog.
            /// </summary>
            public Func<string[], string[]> Answers = labels => null;
            public string[] Offered;
            /// <summary>
            /// Keeps the values shown to the user in Offered, so a test can tell whether the dialog
            /// opened at all.
            /// </summary>
            protected override string[] Ask(string title, string[] labels, string[] values, string[] choices)
            {
                Offered = values;
                return Answers(choices ?? labels);
            }
        }

        /// <summary>Opens the model and its record as the program does at start; the seed is saved into the record first.</summary>
        Host Open(params (string Name, string Value)[] seed)
        {
            var model = new SapModelFile();
            Assert.Equal(0, model.File.OpenFile(ModelPath));
            // The record is opened for the filename the model reports, the same path the program
            // uses.
            var store = ProjectStore.Open(model.GetModelFilename(true));
            // The seed goes into the record's object list and is saved. The store is then
            // reopened, so the view model reads the seed from the file, as at start, not from the
            // in-memory list.
            if (seed.Length > 0)
            {
                foreach (var (name, value) in seed) store.Data.ListOfObjects.Add(new KMData.MyObj { Name = name, value = value });
                store.Save();
                store = ProjectStore.Open(model.GetModelFilename(true));
            }
            // Settings go to the temp folder, so the user's own settings file is never written.
            return new Host(new FeatureHost(model, store, new SettingsFile(Path.Combine(dir, "settings.json"))));
        }

        /// <summary>
        /// Single throws when no card or several cards hold the key, so this also proves the key
        /// belongs to exactly one card.
        /// </summary>
        static CardViewModel Card(ProjectInfoViewModel vm, string key) =>
            vm.Sections.SelectMany(s => s.Cards).Single(c => c.AllFields.Any(f => f.Key == key));

        [Fact]
        public void LoadReadsTheRecordBesideTheModel()
        {
            // The name is seeded under a lower-case key but shows under ProjectNameTbx. Both
            // importance entries are stored in different forms yet load as the same list item.
            var vm = new ProjectInfoViewModel(Open(("projectnametbx", "برج"), ("I_Cbx", "1.2"), ("V5_Importance_Cbx", "۲"),
                ("StrTypeCbx", "چوبی"), ("BaseLevelCbx", "Base")));

            Assert.Equal(new[] { "identity", "building", "seismic", "levels", "notes", "attach" }, vm.Sections.Select(s => s.Id));
            Assert.Equal("برج", vm["ProjectNameTbx"].Text);
            Assert.Equal("گروه 2 ضریب 1.2", vm["I_Cbx"].Text);
            Assert.Equal("گروه 2 ضریب 1.2", vm["V5_Importance_Cbx"].Text);
            // No edition is seeded: the window works as edition 5 and marks the edition as unset.
            Assert.True(vm.IsV5 && vm.EditionUnset);
            // The unlisted structure type is kept and flagged, and the empty Y base follows X.
            Assert.Equal("چوبی", vm["StrTypeCbx"].DroppedValue);
            // An unlisted value is not dropped silently: it is kept in DroppedValue and becomes an
            // error in the review.
            Assert.Contains(vm.Review, r => r.Level == "err" && r.Key == "StrTypeCbx");
            Assert.Equal("Base", vm["YBaseLevelCbx"].Text);
            // The storeys come from the model, top first and the base last.
            Assert.Equal(new[] { "Story3", "Story2", "Story1", "Base" }, vm["BaseLevelCbx"].Items);
            // Only the last storey, Base, carries marks: two of them, because the X and Y bases
            // both resolve to Base.
            var storeys = Card(vm, "BaseLevelCbx").Storeys;
            Assert.True(storeys.Last().IsLast);
            Assert.Equal(new[] { "پایه X", "پایه Y" }, storeys.Last().Marks.Select(m => m.Text));

            // The name saved over the record's lower-case one is the name read back.
            vm["ProjectNameTbx"].Text = "ویلا";
            // Reading the name back through a fresh Open shows that the save wrote the key the
            // loader reads.
            Assert.True(vm.Save(false));
            Assert.Equal("ویلا", new ProjectInfoViewModel(Open())["ProjectNameTbx"].Text);
        }

        [Fact]
        public void EditsFollowTheClassicRulesAndTheReview()
        {
            // The model file is edited before Open, so the model carries these design codes when
            // read.
            var model = JObject.Parse(File.ReadAllText(ModelPath));
            model["steelCode"] = "AISC 360-16";
            model["concreteCode"] = "ACI 318-19";
            File.WriteAllText(ModelPath, model.ToString());
            var host = Open();
            var vm = new ProjectInfoViewModel(host);

            vm["KharposhteNoNumericUpDown"].Text = "9";
            // 9 is held to 5 when entered, and the held value still marks the window dirty.
            Assert.Equal("5", vm["KharposhteNoNumericUpDown"].Text);
            Assert.True(vm.IsDirty);

            // A base level above the top level is told, reviewed, and keeps OK disabled.
            vm["TopLevelCbx"].Text = "Story2";
            // Story3 lies above the chosen top level Story2. The error shows in the review and as
            // a notice, and OK stays disabled while it stands.
            vm["BaseLevelCbx"].Text = "Story3";
            Assert.Contains(vm.Review, r => r.Level == "err" && r.Key == "BaseLevelCbx");
            Assert.Contains("تراز پایه باید پایین\u200cتر از ترازهای انتخاب\u200cشده دیگر باشد.", host.Notices);
            Assert.False(vm.OkCommand.CanExecute(null));
            vm["BaseLevelCbx"].Text = "Base";
            vm["YBaseLevelCbx"].Text = "Base";
            // OK is enabled again once both bases are back at Base.
            Assert.True(vm.OkCommand.CanExecute(null));

            // Most frames are designed in steel, some columns in concrete: either type is warned, and reading
            // the model gives steel without a warning.
            vm["StrTypeCbx"].Text = "بتنی";
            // The model's frames are mostly steel, so picking concrete raises the StrTypeHasSteel
            // notice.
            Assert.Contains(LanleVan.ProjectInfo.Ui.Texts.StrTypeHasSteel, host.Notices);
            host.Notices.Clear();
            // Reading the type from the model picks steel and raises no notice.
            vm["StrTypeCbx"].ReadEtabsCommand.Execute(null);
            Assert.Equal("فولادی", vm["StrTypeCbx"].Text);
            Assert.Empty(host.Notices);
            // The design code read is the one of the structure type.
            vm["DesignCodeTxb"].ReadEtabsCommand.Execute(null);
            // The design code read matches the structure type just read, so it is the model's
            // steel code.
            Assert.Equal("AISC 360-16", vm["DesignCodeTxb"].Text);

            // Floors are the storeys above the base less the penthouses, which must be fewer.
            vm["FloorNoNumericUpDown"].ReadEtabsCommand.Execute(null);
            // Three storeys stand above Base. With the penthouse count still held at 5, the floors
            // would not exceed the penthouses, so the read is refused with a notice.
            Assert.Contains(LanleVan.ProjectInfo.Ui.Texts.PenthousesNotBelowFloors, host.Notices);
            vm["KharposhteNoNumericUpDown"].Text = "1";
            vm["FloorNoNumericUpDown"].ReadEtabsCommand.Execute(null);
            // With one penthouse: 3 storeys − 1 = 2 floors.
            Assert.Equal("2", vm["FloorNoNumericUpDown"].Text);
        }

        [Fact]
        public void SwitchingTheEditionMovesRhoAndTheCards()
        {
            var host = Open();
            var vm = new ProjectInfoViewModel(host);
            vm["PhroXCbx"].Text = "1.3";
            var scaling = Card(vm, "HampXComboBox").Rows.Single(r => r.X.Key == "HampXComboBox");
            // In edition 5, the scaling row is locked.
            Assert.True(scaling.IsLocked);

            vm.SetEditionV4Command.Execute(null);
            Assert.True(vm.IsV4);
            // 1.3 is not in edition 4's list, so X falls back to 1.2 and the user gets one notice
            // about it.
            Assert.Equal("1.2", vm["PhroXCbx"].Text);
            Assert.DoesNotContain("1.3", vm["PhroXCbx"].Items);
            Assert.Single(host.Notices);
            Assert.True(Card(vm, "A_Cbx").IsVisible);
            Assert.False(Card(vm, "V5_Ss_Tbx").IsVisible);
            // Edition 4 shows the A card, hides the edition-5 Ss card and unlocks the scaling row.
            Assert.False(scaling.IsLocked);

            vm.SetEditionV5Command.Execute(null);
            // The edition-5 value of 1.3 survives the trip through edition 4.
            Assert.Equal("1.3", vm["PhroXCbx"].Text);
            Assert.False(Card(vm, "A_Cbx").IsVisible);
            Assert.True(scaling.IsLocked);
        }

        [Fact]
        public void DesignRowsFollowSsS1SoilAndImportance()
        {
            var vm = new ProjectInfoViewModel(Open());
            var card = Card(vm, "V5_Sds");
            vm["V5_Ss_Tbx"].Text = "1";
            // "0/4" is written with a slash and is accepted here as 0.4.
            vm["V5_S1_Tbx"].Text = "0/4";
            vm["V5_Soil_Cbx"].Text = "III";
            // The derived SDS, SD1 and category stay as dashes until the importance is set.
            Assert.Equal(new[] { "—", "—", "—" }, card.Derived.Select(d => d.Value));
            vm["V5_Importance_Cbx"].Text = "گروه 2 ضریب 1.2";
            // With importance set: 0.6667, 0.3733 and category 3, which is also written to the
            // V5_SDC field as "3".
            Assert.Equal(new[] { "0.6667", "0.3733", "SDC-3" }, card.Derived.Select(d => d.Value));
            Assert.Equal("3", vm["V5_SDC"].Text);

            // Low values keep an ordinary building in group 1, and an essential one reaches group 2.
            vm["V5_Ss_Tbx"].Text = "0.3";
            // Lower Ss and S1 on soil II give 0.2, 0.0667 and category 1.
            vm["V5_S1_Tbx"].Text = "0.1";
            vm["V5_Soil_Cbx"].Text = "II";
            Assert.Equal(new[] { "0.2", "0.0667", "SDC-1" }, card.Derived.Select(d => d.Value));
            vm["V5_Importance_Cbx"].Text = "گروه 1 ضریب 1.4";
            // Changing only the importance raises the stored category from 1 to 2.
            Assert.Equal("2", vm["V5_SDC"].Text);

            // Soil VI has no table values.
            vm["V5_Soil_Cbx"].Text = "VI";
            // Soil VI clears the derived values and explains why in the strip note.
            Assert.Equal(new[] { "—", "—", "—" }, card.Derived.Select(d => d.Value));
            Assert.StartsWith("زمین نوع VI", card.StripNote);
        }

        [Fact]
        public void SubWindowsGiveTheAValueAndThePeriods()
        {
            var host = Open();
            var vm = new ProjectInfoViewModel(host);
            vm.SetEditionV4Command.Execute(null);
            // Picks the second choice offered, so A becomes 0.30. This needs edition 4, where the
            // A card is shown.
            host.Answers = choices => new[] { choices[1] };
            vm["A_Cbx"].PickerCommand.Execute(null);
            Assert.Equal("0.30", vm["A_Cbx"].Text);

            // The periods are read only after a save: the dialog offers those of the modes with the largest UX
            // and UY mass ratios, and the window then reloads from the record.
            var period = Card(vm, "AnalyticalTxTbx").Rows.Single(r => r.IsPeriod);
            // The periods sub-window first asks to save. Declining means no dialog opens, Offered
            // stays null and the period stays empty.
            host.Answers = labels => new[] { "0.612", "0.55" };
            host.Answer = false;
            period.PeriodCommand.Execute(null);
            Assert.Null(host.Offered);
            Assert.Equal("", vm["AnalyticalTxTbx"].Text);
            host.Answer = true;
            period.PeriodCommand.Execute(null);
            // The offered periods come from the modes with the largest UX and UY ratios. The
            // answer 0.55 is stored as typed, not as the offered 0.548.
            Assert.Equal(new[] { "0.612", "0.548" }, host.Offered);
            Assert.Equal("0.612", vm["AnalyticalTxTbx"].Text);
            Assert.Equal("0.55", vm["AnalyticalTyTbx"].Text);
            // The window reloads from the record after the save, and A keeps its value.
            Assert.Equal("0.30", vm["A_Cbx"].Text);
            Assert.Equal("0.55", Open().Store.FIND("AnalyticalTyTbx").value);

            // The storey dimensions: a pair a storey, top first, kept in the record beside the model; the
            // window keeps its unsaved edits.
            string[] asked = null;
            // Six labels means three storeys with an X and a Y entry each. Only the first pair
            // gets values, and one dimension entry is kept, for Story3.
            host.Answers = labels => (asked = labels).Select((l, i) => i == 0 ? "12.5" : i == 1 ? "13.5" : "").ToArray();
            vm["ProjectNameTbx"].Text = "برج";
            // This is the one card with an action: the storey dimensions.
            vm.Sections.SelectMany(s => s.Cards).Single(c => c.HasAction).ActionCommand.Execute(null);
            // The unsaved name survives the sub-window's write to the record.
            Assert.Equal("برج", vm["ProjectNameTbx"].Text);
            Assert.Equal(6, asked.Length);
            Assert.StartsWith("Story3", asked[0]);
            var kept = Open().Store.ListOfUserStoryDimentionsBO.Single();
            Assert.Equal(("Story3", 12.5, 13.5), (kept.StoryName, kept.DimensionX, kept.DimensionY));

            // An export and an import of everything give the storey dimensions back.
            string exported = Path.Combine(dir, "export" + ProjectStore.Extension);
            // The export is built from the store with ProjectInfoRecord.Load. The import with
            // ImportScope.All restores the cleared dimension list.
            host.WriteFile(exported, ProjectInfoRecord.Load(host.Store, host.Lists, host.DesignSpectrum));
            host.Store.ListOfUserStoryDimentionsBO.Clear();
            ProjectInfoHost.Copy(ProjectInfoHost.ReadFile(exported), host.Store, ImportScope.All);
            Assert.Equal("Story3", host.Store.ListOfUserStoryDimentionsBO.Single().StoryName);

            // A model not analysed has no modal results: the user is told, and the periods stay.
            var model = JObject.Parse(File.ReadAllText(ModelPath));
            // Marking the model not analysed leaves it without modal results, so the periods
            // dialog never opens.
            model["analysed"] = false;
            File.WriteAllText(ModelPath, model.ToString());
            var notAnalysed = Open();
            new ProjectInfoViewModel(notAnalysed).OpenSubWindow("period");
            Assert.Null(notAnalysed.Offered);
            Assert.StartsWith("مدل نتایج تحلیل مودال ندارد", notAnalysed.Notices.Single());
            // The period saved earlier stays in the record.
            Assert.Equal("0.612", Open().Store.FIND("AnalyticalTxTbx").value);
        }

        [Fact]
        public void SearchFindsShownFieldsAndJumpsToThem()
        {
            var vm = new ProjectInfoViewModel(Open(("ShahrTxb", "تهران")));
            string jumped = null;
            vm.JumpRequested += (s, key) => jumped = key;

            // The search text is typed with the Arabic kaf and still finds the field written with
            // the Persian one.
            vm.SearchText = "كارفرما";   // Arabic kaf folds to the Persian one
            Assert.True(vm.IsSearchOpen);
            Assert.Equal("KarfarmaTbx", vm.SearchHits.First().Key);
            // Without a hit given, OpenHit jumps to KarfarmaTbx, the first hit, and closes the
            // search.
            vm.OpenHit(null);
            Assert.Equal("KarfarmaTbx", jumped);
            Assert.False(vm.IsSearchOpen);

            vm.SearchText = "تهران";
            // Field values are searched as well as labels: the seeded city matches one field only.
            Assert.Equal(new[] { "ShahrTxb" }, vm.SearchHits.Select(h => h.Key));

            // Fields of the other edition's card are not found.
            vm.SearchText = "تیپ خاک";
            // The window is in edition 5 here, so this text matches nothing.
            Assert.True(vm.SearchFoundNothing);
        }

        [Fact]
        public void SaveKeepsTheRecordBesideTheModelAcrossARestart()
        {
            var host = Open();
            var vm = new ProjectInfoViewModel(host);
            vm["ProjectNameTbx"].Text = "برج";
            vm["V5_Ss_Tbx"].Text = "1";
            vm["V5_S1_Tbx"].Text = "0.4";
            vm["V5_Soil_Cbx"].Text = "III";
            vm["V5_Importance_Cbx"].Text = "گروه 2 ضریب 1.2";
            vm["PhroXCbx"].Text = "1.3";

            // A negative period is refused.
            vm["AnalyticalTxTbx"].Text = "-0.5";
            // The negative period blocks the save, and no record file is created beside the model.
            Assert.False(vm.Save(false));
            Assert.False(File.Exists(Path.ChangeExtension(ModelPath, ProjectStore.Extension)));
            vm["AnalyticalTxTbx"].Text = "0.5";

            bool? closed = null;
            vm.CloseRequested += (s, saved) => closed = saved;
            // OK saves, raises CloseRequested with true and clears the dirty flag.
            vm.OkCommand.Execute(null);
            Assert.True(closed);
            Assert.False(vm.IsDirty);

            var again = Open();
            Assert.Equal("برج", again.Store.FIND("ProjectNameTbx").value);
            // The category is computed from the inputs above and saved as "3". The importance is
            // stored as "2", not as the item's text.
            Assert.Equal("3", again.Store.FIND("V5_SDC").value);
            Assert.Equal("2", again.Store.FIND("V5_Importance_Cbx").value);
            Assert.Equal("1.3", again.Store.FIND("PhroXCbx").value);
            var reopened = new ProjectInfoViewModel(again);
            Assert.Equal("برج", reopened["ProjectNameTbx"].Text);
            // Once saved, the record carries an edition, so the reopened window no longer reports
            // it unset.
            Assert.False(reopened.EditionUnset);

            // Reloading from the file drops unsaved edits; cancelling asks first and "بازگشت" stays.
            reopened["ProjectNameTbx"].Text = "ویلا";
            // Reload reads the file again, so the unsaved edit is lost and the window is clean.
            reopened.ReloadFromModelCommand.Execute(null);
            Assert.Equal("برج", reopened["ProjectNameTbx"].Text);
            Assert.False(reopened.IsDirty);
            reopened["ProjectNameTbx"].Text = "ویلا";
            // Cancel with edits asks first. Stay keeps the window open and returns false.
            Assert.False(reopened.Cancel());
            again.Choice = SaveChoice.Discard;
            // Discard closes the window without saving, so the record still holds the earlier
            // name.
            Assert.True(reopened.Cancel());
            Assert.Equal("برج", Open().Store.FIND("ProjectNameTbx").value);
        }

        [Fact]
        public void SaveIsRefusedUnderAPersianFolder()
        {
            var persian = Path.Combine(dir, "پروژه");
            Directory.CreateDirectory(persian);
            File.Copy(ModelPath, Path.Combine(persian, "ThreeStoreyMixed.json"));
            var model = new SapModelFile();
            Assert.Equal(0, model.File.OpenFile(Path.Combine(persian, "ThreeStoreyMixed.json")));
            var host = new Host(new FeatureHost(model, ProjectStore.Open(model.GetModelFilename(true)), new SettingsFile(Path.Combine(dir, "settings.json"))));
            var vm = new ProjectInfoViewModel(host);
            vm["ProjectNameTbx"].Text = "برج";
            // A Persian folder name blocks the save with one notice. The edits stay dirty, and no
            // record file is written.
            Assert.False(vm.Save(false));
            Assert.True(vm.IsDirty);
            Assert.StartsWith("نام پوشه", host.Notices.Single());
            Assert.Empty(Directory.GetFiles(persian, "*" + ProjectStore.Extension));
        }

        [Fact]
        public void AModelNotSavedYetKeepsTheSavedRecordInMemory()
        {
            // ProjectStore.Open("") gives a store with no file, as for a model not yet saved.
            var host = new Host(new FeatureHost(new SapModelFile(), ProjectStore.Open(""), new SettingsFile(Path.Combine(dir, "settings.json"))));
            var vm = new ProjectInfoViewModel(host);
            vm["ProjectNameTbx"].Text = "برج";
            Assert.True(vm.Save(false));
            Assert.Equal("برج", host.Store.FIND("ProjectNameTbx").value);
            // There is no file to read it back from, so reloading leaves it.
            vm.ReloadFromModelCommand.Execute(null);
            // With no file to read, reloading keeps the in-memory value.
            Assert.Equal("برج", host.Store.FIND("ProjectNameTbx").value);
        }

        [Fact]
        public void DeleteClearsTheRecordOnlyAfterConfirmation()
        {
            var host = Open(("ProjectNameTbx", "برج"));
            // Added after Open, yet still shown as a user row, so the view model takes the store's
            // lists as they are in memory.
            host.Store.ListOfUserObjects.Add(new KMData.MyObj { LableName = "ناظر", value = "x" });
            var vm = new ProjectInfoViewModel(host);

            host.Answer = false;
            // Declining the confirmation leaves the fields and the user rows untouched.
            vm.DeleteAllCommand.Execute(null);
            Assert.Equal("برج", vm["ProjectNameTbx"].Text);
            Assert.Single(vm.UserRows);

            host.Answer = true;
            vm.DeleteAllCommand.Execute(null);
            // Confirming empties both lists in the store and the window's fields. The window is
            // marked dirty, and the record file is not written yet.
            Assert.Empty(host.Store.ListOfObjects);
            Assert.Empty(host.Store.ListOfUserObjects);
            Assert.Equal("", vm["ProjectNameTbx"].Text);
            Assert.Empty(vm.UserRows);
            Assert.True(vm.IsDirty);
        }

        [Fact]
        public void UserRowsWithoutALabelAreDroppedOnSave()
        {
            var host = Open();
            var vm = new ProjectInfoViewModel(host);
            vm.AddUserRowCommand.Execute(null);
            vm.AddUserRowCommand.Execute(null);
            vm.UserRows[0].Label = "ناظر";
            vm.UserRows[0].Value = "مهندس الف";
            vm.UserRows[1].Value = "بی‌عنوان";
            // A user row appears in the preview with a null key, unlike the fixed fields.
            Assert.Contains(vm.Preview, r => r.Label == "ناظر" && r.Value == "مهندس الف" && r.Key == null);

            // Removing the first row moves the unlabelled row to index 0, and it is labelled
            // before the save, so one row named as above is saved.
            vm.UserRows[0].RemoveCommand.Execute(null);
            vm.UserRows[0].Label = "ناظر";
            Assert.True(vm.Save(false));
            Assert.Equal(new[] { "ناظر" }, Open().Store.ListOfUserObjects.Select(o => o.LableName));
        }

        [Fact]
        public void PanePayloadsCarryTheBookletPageAndTheReview()
        {
            var vm = new ProjectInfoViewModel(Open(("ProjectNameTbx", "برج")));
            // Print adds the field to the booklet preview, whose count matches its row count.
            vm["ProjectNameTbx"].Print = true;

            var preview = JObject.Parse(PanePayload.Preview(vm));
            Assert.Equal("preview", (string)preview["type"]);
            Assert.Equal("دفترچه محاسبات : برج", (string)preview["page"]["title"]);
            Assert.False((bool)preview["page"]["hasImage"]);
            Assert.Equal("ProjectNameTbx", (string)preview["rows"][0]["key"]);
            Assert.Equal(((JArray)preview["rows"]).Count, (int)preview["count"]);

            vm.PrintNoPluginCommand.Execute(null);
            // This command clears every print flag, so the preview is left empty.
            Assert.Equal(0, (int)JObject.Parse(PanePayload.Preview(vm))["count"]);

            // The unset edition is an information item, which the review count leaves out.
            var review = JObject.Parse(PanePayload.Review(vm));
            Assert.Equal("review", (string)review["type"]);
            // The unset edition shows as an info item with a null key. The review count counts
            // only items of other levels.
            Assert.Contains(review["items"], i => (string)i["level"] == "info" && i["key"].Type == JTokenType.Null);
            Assert.Equal(((JArray)review["items"]).Count(i => (string)i["level"] != "info"), (int)review["count"]);
            // JumpKey takes the key from a "jump|key" message from the pane.
            Assert.Equal("ProjectNameTbx", PanePayload.JumpKey("jump|ProjectNameTbx"));
        }
    }
}
