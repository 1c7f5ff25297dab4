/*
 * Tests the settings dialog's view model over an in-memory store, with the real session, catalogue
 * and layout. The tests cover pending edits and how they count as changed rows, search and its
 * fallback suggestion, OK writing only changed keys in the store's own form with a single save,
 * and OK failing without changing anything. They also cover stored choices the catalogue does not
 * list, and resetting a page or every page without saving. Host is also used by the file tests to
 * build the start's host over a given settings path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using LanleVan.SettingsCenter.Model;
using LanleVan.SettingsCenter.Ui;
using DalnoroMohaseb;
using Xunit;

namespace Tests.Settings
{
    /// <summary>The settings dialog's state, through its view model over the real session, catalogue and store.</summary>
    public class SettingsViewModelTests
    {
        /// <summary>The start's host over a settings file that is never written.</summary>
        internal static SettingsHost Host(string settingsPath = null) => new SettingsHost(new FeatureHost(null, ProjectStore.Open(""),
            new SettingsFile(settingsPath ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.json"))));

        /// <summary>
        /// Each view model gets its own store-backed session. The host is built over a temp path
        /// that these tests never write.
        /// </summary>
        static SettingsViewModel Vm(ISettingsStore store) => new SettingsViewModel(new SettingsSession(store), Host());

        /// <summary>
        /// First throws if the layout has no row with this key, so a renamed row fails the test at
        /// once.
        /// </summary>
        static RowSpec Row(string key) => SettingsLayout.AllRows.First(r => r.Key == key);

        [Fact]
        public void AnEditIsPendingAndCountsAsUnsavedUntilUndone()
        {
            var vm = Vm(new InMemorySettingsStore());
            int raised = 0;
            vm.Changed += (s, e) => raised++;

            // The checklist option has no row of its own: it appears under the "checklist.fields"
            // row, which groups several store keys.
            vm.Set("ShowHeader", false);
            vm.Set("ProjectNameTbxBool", false);

            // Changed fires once for each Set call.
            Assert.Equal(2, raised);
            // Get returns the pending value and Stored returns the store's value. With an empty
            // store, Stored gives the catalogue default, which is true here.
            Assert.False((bool)vm.Session.Get("ShowHeader"));
            Assert.True((bool)vm.Session.Stored("ShowHeader"));
            Assert.Equal(new[] { "ShowHeader", "checklist.fields" }, vm.ChangedRows.Select(r => r.Key));
            Assert.True(vm.PageHasChanges(SettingsLayout.Page("reports")));
            Assert.False(vm.PageHasChanges(SettingsLayout.Page("general")));
            // The flag selects which value to describe: true gives the stored value (on) and false
            // gives the pending one (off).
            Assert.Equal("روشن", vm.Describe(Row("ShowHeader"), true));
            Assert.Equal("خاموش", vm.Describe(Row("ShowHeader"), false));
            Assert.Equal("9 ردیف", vm.Describe(Row("checklist.fields"), false));
            // The footer text row is gated by showFooter.
            vm.Set("showFooter", false);
            Assert.False(vm.IsEnabled(Row("TextBoxFooter")));

            vm.Set("ShowHeader", true);
            vm.Set("ProjectNameTbxBool", true);
            vm.Set("showFooter", true);
            // Changes are measured against the stored values, not against an edit history, so
            // setting each value back empties the list.
            Assert.Empty(vm.ChangedRows);
        }

        [Fact]
        public void SearchFindsRowsByPageAndSuggestsWhenNothingMatches()
        {
            var vm = Vm(new InMemorySettingsStore());

            var pdf = vm.Search("pdf");
            // Results are grouped by page, each page paired with its matching rows. Here "pdf"
            // matches rows on the reports page only.
            Assert.Equal("reports", Assert.Single(pdf).Key.Id);
            Assert.Contains(pdf[0].Value, r => r.Key == "ExportPdfDefault");
            // Arabic letters and every token must match: "رنگ بار" finds the load colours only.
            var colours = vm.Search("رنگ بار");
            // Every token of the query must match, so the two-word query narrows to the single
            // load-colours row, while the one-word query matches several pages.
            Assert.Equal("loadcolours", Assert.Single(Assert.Single(colours).Value).Key);
            Assert.True(vm.Search("رنگ").Count > 1);

            Assert.Empty(vm.Search("zzzz"));
            // A query of only spaces finds nothing, just like a query with no match.
            Assert.Empty(vm.Search("   "));
            Assert.Equal("عبارت دیگری را امتحان کنید؛ مثلا «رنگ»، «پشتیبان» یا «PDF».", vm.SearchSuggestion());
        }

        [Fact]
        public void OkWritesOnlyTheChangedStoreKeysInStoreFormAndSavesOnce()
        {
            var store = new InMemorySettingsStore();
            // Seeding fixes the type the store keeps for a key; writes are given in that type.
            store.Seed("Backup_time", typeof(int), 20);
            // The custom shades are seeded so they exist; since nothing edits them, OK must leave
            // them out.
            foreach (var key in SettingsCatalog.CustomShadeKeys)
                store.Seed(key, typeof(string), "FFFFFF");
            var vm = Vm(store);

            vm.Set("ModernMenu", true);
            vm.Set("Backup_time", 15);
            vm.Set("Col_Dead", "00FF00");
            vm.Set("AskForOpeningMSwodReport", false);
            vm.Set("palette", ((PaletteValue)vm.Session.Get("palette")).WithChoice("p3"));
            // The second item is set because ModernMenu changed, telling the caller the menu style
            // must switch.
            var (writes, menuStyle) = vm.Ok();

            Assert.Equal(1, store.Saves);
            Assert.True(menuStyle);
            // The write list returned by OK matches the store's writes one for one and in the same
            // order.
            Assert.Equal(store.Writes.Select(w => w.Key), writes.Select(w => w.StoreKey));
            Assert.Equal(15, store.Get("Backup_time"));
            // A hex colour row is written to the store as a Color, opaque, with the hex digits as
            // red, green and blue.
            Assert.Equal(Color.FromArgb(255, 0, 255, 0), store.Get("Col_Dead"));
            // The row says "open Word by itself"; the store keeps whether to ask.
            Assert.Equal(true, store.Get("AskForOpeningMSwodReport"));
            Assert.Equal(Palettes.Find("p3").Codes, SettingsCatalog.ShadeKeys.Select(store.Get));
            // The custom shades did not change, so they are not written.
            Assert.DoesNotContain(store.Writes, w => w.Key.StartsWith("ReportCustomShade"));
            // All five shade writes come from the one palette row.
            Assert.Equal(new[] { "palette" }, writes.Where(w => w.StoreKey.StartsWith("ReportShade")).Select(w => w.RowKey).Distinct());
            Assert.Empty(vm.ChangedRows);
            // With no pending edits left, a second OK has no menu change to report.
            Assert.Null(vm.Ok().MenuStyleChange);
        }

        [Fact]
        public void ARefusedValueLeavesTheStoreAsItWasAndTheEditsPending()
        {
            var store = new InMemorySettingsStore();
            store.Seed("AskForAnalysisOption", typeof(bool), true);
            // A store that keeps the interval as text refuses the number OK writes.
            store.Seed("Backup_time", typeof(string), "10");
            var vm = Vm(store);
            // A snapshot of every stored value taken before OK, for comparing after the failure.
            var before = SettingsCatalog.All.ToDictionary(d => d.Key, d => vm.Session.Stored(d.Key));

            vm.Set("AskForAnalysisOption", false);
            vm.Set("CheckUpdatesOnStart", false);
            vm.Set("Backup_time", 30);
            vm.Set("ShowHeader", false);
            // The exception carries the write that failed, with the cast error as its inner
            // exception.
            var ex = Assert.Throws<SettingsApplyException>(() => vm.Ok());

            Assert.Equal("Backup_time", ex.Write.RowKey);
            Assert.IsType<InvalidCastException>(ex.InnerException);
            Assert.Equal(0, store.Saves);
            // The earlier write to this key is undone, and the later key ShowHeader is never
            // written, so no key is left half-applied.
            Assert.Equal(true, store.Get("AskForAnalysisOption"));
            Assert.Equal("10", store.Get("Backup_time"));
            Assert.False(store.Contains("ShowHeader"));
            var again = new SettingsSession(store);
            Assert.All(before, kv => Assert.Equal(kv.Value, again.Get(kv.Key)));
            // All four edits remain pending, so the user can change the value and try OK again.
            Assert.Equal(4, vm.ChangedRows.Count);
        }

        [Fact]
        public void AStoredChoiceTheCatalogueDoesNotListReadsAsTheDefault()
        {
            var store = new InMemorySettingsStore();
            store.Seed("ToastCorner", typeof(string), "XX");
            var vm = Vm(store);
            // "XX" is not among the catalogue's choices, so it reads as the default "BR". The
            // stored value described below is also bottom-right.
            Assert.Equal("BR", vm.Session.Get("ToastCorner"));
            vm.Set("ToastCorner", "TL");
            Assert.Equal("پایین، راست", vm.Describe(Row("ToastCorner"), true));
        }

        [Fact]
        public void ResetPageAndResetAllGoBackToTheDefaultsWithoutSaving()
        {
            var store = new InMemorySettingsStore();
            store.Seed("Backup_time", typeof(int), 30);
            store.Seed("ShowHeader", typeof(bool), false);
            var vm = Vm(store);
            vm.Set("BackupToast", false);

            vm.Page = "backup";
            // Only rows on the current page go back to their defaults. BackupToast's pending edit
            // is undone, and Backup_time's default 10 now differs from the stored 30. ShowHeader
            // is on another page and is left alone.
            vm.ResetPage();
            Assert.Equal(10, vm.Session.Get("Backup_time"));
            Assert.True((bool)vm.Session.Get("BackupToast"));
            Assert.False((bool)vm.Session.Get("ShowHeader"));
            Assert.Equal(new[] { "Backup_time" }, vm.ChangedRows.Select(r => r.Key));

            // ResetAll also returns ShowHeader to its default, true, which differs from the stored
            // false. Neither reset saves anything.
            vm.ResetAll();
            Assert.True((bool)vm.Session.Get("ShowHeader"));
            Assert.Equal(new[] { "Backup_time", "ShowHeader" }, vm.ChangedRows.Select(r => r.Key));
            Assert.Equal(0, store.Saves);

            // Revert drops every pending edit, so the session matches the store again.
            vm.Revert();
            Assert.Empty(vm.ChangedRows);
        }
    }
}
