/*
 * Checks that settings survive the trip to disk through the real settings file, using a fresh
 * folder under the temp path for each test instance. One test sets values through the view model
 * and OK, then reads them back through a new session and through the file's typed Read. Another
 * checks how shades with no palette choice are read. The last exports one file and imports it into
 * another path, then checks that non-settings files are rejected. Dispose closes any toasts these
 * tests leave open and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalnoroMohaseb;
using LanleVan.SettingsCenter.Model;
using LanleVan.SettingsCenter.Ui;
using Xunit;

namespace Tests.Settings
{
    /// <summary>The start's settings file under the settings dialog: what OK saves is what the next opening and the start read.</summary>
    public class SettingsFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives every test its own folder
        /// and its own settings.json.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        string FilePath => Path.Combine(dir, "settings.json");

        public void Dispose()
        {
            // Toasts stay in Application.OpenForms until closed, and the import test counts them.
            // ToList takes a copy first because closing a form changes the collection being
            // walked.
            foreach (var toast in Application.OpenForms.OfType<Toast>().ToList()) toast.Close();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void WhatOkSavesIsWhatTheNextOpeningAndTheStartRead()
        {
            // The session and the host both point at FilePath, so OK writes to the same file the
            // later asserts read.
            var vm = new SettingsViewModel(new SettingsSession(new SettingsFile(FilePath)), SettingsViewModelTests.Host(FilePath));
            vm.Set("ModernMenu", true);
            vm.Set("BusyBannerStyle", "neon");
            vm.Set("ToastScale", 1.25);
            vm.Set("ToastCorner", "TL");
            vm.Set("CheckUpdatesOnStart", false);
            vm.Set("HazardMapOpacity", 35);
            vm.Set("TextBoxFooter", "دفتر فنی");
            vm.Set("ForColorForHeaderFooter", "102030");
            vm.Set("Col_Live", "C00000");
            // The palette is a single composite value: the current one is read from the session,
            // and its first custom slot is changed through WithCustom.
            vm.Set("palette", ((PaletteValue)vm.Session.Get("palette")).WithCustom(0, "#123456"));
            vm.Ok();

            var file = new SettingsFile(FilePath);
            var again = new SettingsSession(file);
            // A new file object and a new session must give, for every catalogue key, the same
            // value the saved session held before OK.
            Assert.All(SettingsCatalog.All, d => Assert.Equal(vm.Session.Get(d.Key), again.Get(d.Key)));
            // Each Read is given a fallback different from the saved value, so a pass shows the
            // value came from the file.
            Assert.True(file.Read("ModernMenu", false));
            Assert.Equal("neon", file.Read("BusyBannerStyle", "light"));
            Assert.Equal(1.25, file.Read("ToastScale", 1.0));
            Assert.Equal("TL", file.Read("ToastCorner", "BR"));
            Assert.False(file.Read("CheckUpdatesOnStart", true));
        }

        [Fact]
        public void ShadesOfNoPaletteReadAsMixedUntilAPaletteIsChosen()
        {
            var file = new SettingsFile(FilePath);
            string[] shades = { "222A35", "323C50", "8496B0", "C4D0E2", "E4E9F0" };
            // The five shade keys are written straight into the file with no palette choice, then
            // saved, as an older file would hold them.
            for (int i = 0; i < 5; i++) file.Set(SettingsCatalog.ShadeKeys[i], shades[i]);
            file.Save();
            var vm = new SettingsViewModel(new SettingsSession(new SettingsFile(FilePath)), SettingsViewModelTests.Host(FilePath));
            var row = SettingsLayout.AllRows.First(r => r.Key == "palette");

            var value = (PaletteValue)vm.Session.Get("palette");
            // These shades match no named palette, so the choice reads as Mixed and the effective
            // shades are the stored five in order.
            Assert.Equal(PaletteValue.Mixed, value.Choice);
            Assert.Equal(shades, value.Effective);
            Assert.Equal("ترکیبی", vm.Describe(row, true));

            // Choosing "p2" and pressing OK rewrites all five shade keys with that palette's
            // codes.
            vm.Set("palette", value.WithChoice("p2"));
            vm.Ok();
            Assert.Equal(Palettes.Find("p2").Codes, SettingsCatalog.ShadeKeys.Select(new SettingsFile(FilePath).Get));
        }

        [Fact]
        public void ExportedSettingsImportIntoAnotherUsersFile()
        {
            var source = new SettingsFile(FilePath);
            source.Set("ToastCorner", "TL");
            // A colour in comma form, and below it a key the catalogue does not hold.
            source.Set("Col_Dead", "10, 20, 30");
            source.Set("NotASetting", 1);
            source.Save();
            string exported = Path.Combine(dir, "exported.json");
            SettingsViewModelTests.Host(FilePath).Export(exported);

            // This path's folder does not exist yet, so Import must also create the folder.
            string other = Path.Combine(dir, "other", "settings.json");
            var host = SettingsViewModelTests.Host(other);
            host.Import(exported);

            var imported = new SettingsSession(new SettingsFile(other));
            Assert.Equal("TL", imported.Get("ToastCorner"));
            // The comma form is normalised to hex on the way through: 10, 20, 30 becomes 0A, 14,
            // 1E.
            Assert.Equal("0A141E", imported.Get("Col_Dead"));
            // Export keeps only catalogue keys, so the unknown key never reaches the exported
            // file.
            Assert.False(new SettingsFile(exported).Contains("NotASetting"));

            // A file that is not a settings file, text or a model, is told and changes nothing.
            string before = File.ReadAllText(other), text = Path.Combine(dir, "notes.txt"), model = Path.Combine(dir, "model.json");
            File.WriteAllText(text, "not settings");
            File.WriteAllText(model, "{ \"units\": \"kN_m_C\", \"stories\": [] }");
            host.Import(text);
            host.Import(model);
            Assert.Equal(before, File.ReadAllText(other));
            // Each rejected import shows one toast with the same body: one for the text file and
            // one for the model, so two.
            Assert.Equal(2, Application.OpenForms.OfType<Toast>().Count(t => t.Body == "این فایل تنظیماتی ندارد؛ تنظیمات تغییری نکرد."));
        }
    }
}
