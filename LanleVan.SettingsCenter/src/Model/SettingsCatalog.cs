/*
 * Holds the dialog's fixed table of settings as SettingDef rows, built once when the class is
 * first used and then read by SettingsSession. SettingsSession loads, resets and writes settings
 * by walking All and looking at each row's kind, default and page. Most rows map to one store key
 * of the same name. The palette row's value is written over the ten shade keys. The load colours
 * keep hex text in the dialog while their store type is Color. Find serves lookups by key through
 * an ordinal dictionary built from All.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>
    /// Every setting the dialog edits: kind, store type, default, page, tier, effect and limits.
    /// The palette is one setting over ten store keys (<see cref="ShadeKeys"/>, <see cref="CustomShadeKeys"/>).
    /// </summary>
    public static class SettingsCatalog
    {
        /// <summary>The checklist's field switches, in the order the checklist shows them.</summary>
        public static readonly IReadOnlyList<string> ChecklistFieldKeys = new[]
        {
            "ProjectCodeTbxBool", "ProjectNameTbxBool", "KarbariTbxBool", "KarfarmaTbxBool", "MoshaverTxbBool",
            "PelakSabtiTxbBool", "OstanTxbBool", "ShahrTxbBool", "AdressTxbBool", "StrTypeCbxBool",
        };

        /// <summary>The load-type colours and their shipped defaults (RRGGBB).</summary>
        public static readonly IReadOnlyList<KeyValuePair<string, string>> LoadColours = new[]
        {
            new KeyValuePair<string, string>("Col_BackG", "FFFFFF"),
            new KeyValuePair<string, string>("Col_ForG", "000000"),
            new KeyValuePair<string, string>("Col_Dead", "0000FF"),
            new KeyValuePair<string, string>("Col_Live", "FF0000"),
            new KeyValuePair<string, string>("Col_Spx", "008000"),
            new KeyValuePair<string, string>("Col_Spy", "800080"),
            new KeyValuePair<string, string>("Col_SpxT", "008080"),
            new KeyValuePair<string, string>("Col_SpyT", "808000"),
            new KeyValuePair<string, string>("Col_wind", "A52A2A"),
        };

        /// <summary>The five report shades, darkest first (the colours the reports use).</summary>
        public static readonly IReadOnlyList<string> ShadeKeys =
            new[] { "ReportShade1", "ReportShade2", "ReportShade3", "ReportShade4", "ReportShade5" };

        /// <summary>The five custom shades, kept while another palette is chosen.</summary>
        public static readonly IReadOnlyList<string> CustomShadeKeys =
            new[] { "ReportCustomShade1", "ReportCustomShade2", "ReportCustomShade3", "ReportCustomShade4", "ReportCustomShade5" };

        /// <summary>
        /// Shorthand for rows that need nothing beyond the constructor, with tier A and immediate
        /// effect unless given. Rows with limits, a length cap or choices call new SettingDef
        /// directly, because an object initializer can follow only a new expression, not a method
        /// call.
        /// </summary>
        private static SettingDef D(string key, SettingKind kind, Type storeType, object uiDefault, string page,
            Tier tier = Tier.A, Effect effect = Effect.Now)
            => new SettingDef(key, kind, storeType, uiDefault, page, tier, effect);

        /// <summary>
        /// Static fields initialise in textual order, so ChecklistFieldKeys and LoadColours must
        /// stay above this field; moved below it, Concat would get null and the class would fail to
        /// initialise. The 27 written rows come first. Then comes one Bool row per checklist key
        /// (page controls, default true, next report) and one ColourRgb row per load colour, whose
        /// default is the hex text paired with it, for 46 rows. ResetPage in SettingsSession
        /// matches page strings exactly, so a misspelt page id leaves a row out of its page's
        /// reset.
        /// </summary>
        public static readonly IReadOnlyList<SettingDef> All = new[]
        {
            D("AskForAnalysisOption", SettingKind.Bool, typeof(bool), true, "general"),
            D("CheckUpdatesOnStart", SettingKind.Bool, typeof(bool), true, "general", Tier.B, Effect.Restart),
            D("ShowEditionNotice", SettingKind.Bool, typeof(bool), true, "general", Tier.B, Effect.NextOpen),

            D("Backup_CheckBox", SettingKind.Bool, typeof(bool), true, "backup", effect: Effect.NextOpen),
            D("Backup_time_CheckBox1", SettingKind.Bool, typeof(bool), false, "backup"),
            new SettingDef("Backup_time", SettingKind.Minutes, typeof(int), 10, "backup", Tier.A, Effect.Now) { Min = 5, Max = 60 },
            new SettingDef("BackupKeepCount", SettingKind.Int, typeof(int), 10, "backup", Tier.B, Effect.Now) { Min = 0, Max = 100 },
            D("BackupToast", SettingKind.Bool, typeof(bool), true, "backup", Tier.B),

            D("palette", SettingKind.Palette, typeof(string),
                new PaletteValue(Palettes.ResetId, Palettes.Find(Palettes.ResetId).Codes), "reports", effect: Effect.NextReport),
            D("ForColorForHeaderFooter", SettingKind.Hex, typeof(string), "FFFFFF", "reports", effect: Effect.NextReport),
            D("ShowHeader", SettingKind.Bool, typeof(bool), true, "reports", effect: Effect.NextReport),
            D("showFooter", SettingKind.Bool, typeof(bool), true, "reports", effect: Effect.NextReport),
            new SettingDef("TextBoxFooter", SettingKind.Text, typeof(string), "", "reports", Tier.A, Effect.NextReport) { MaxLength = 80 },
            D("ShowLogo", SettingKind.Bool, typeof(bool), true, "reports", Tier.B, Effect.NextReport),
            // The row says "open Word by itself"; the store keeps whether to ask.
            D("AskForOpeningMSwodReport", SettingKind.InvertedBool, typeof(bool), true, "reports", effect: Effect.NextReport),
            D("ExportPdfDefault", SettingKind.Bool, typeof(bool), false, "reports", Tier.B, Effect.NextOpen),

            D("DoControlsOnSaveAndAnalysisCheckBox", SettingKind.Bool, typeof(bool), false, "controls"),
            D("JustShowErrors", SettingKind.Bool, typeof(bool), false, "controls"),
            D("ProjectInfoToolStripMenuItem", SettingKind.Bool, typeof(bool), true, "controls", effect: Effect.NextReport),

            D("ModernMenu", SettingKind.MenuStyle, typeof(bool), false, "appearance", Tier.B),
            D("ModernProjectInfo", SettingKind.Bool, typeof(bool), false, "appearance", Tier.B, Effect.NextOpen),
            new SettingDef("BusyBannerStyle", SettingKind.Choice, typeof(string), Dalnoro.FeatureKit.Ui.BusyBannerStyles.Default, "appearance", Tier.B, Effect.Restart)
                { Choices = Dalnoro.FeatureKit.Ui.BusyBannerStyles.Ids },
            new SettingDef("ToastScale", SettingKind.Double, typeof(double), 1.0, "appearance", Tier.B, Effect.Now) { Min = 0.5, Max = 2 },
            new SettingDef("ToastCorner", SettingKind.Choice, typeof(string), "BR", "appearance", Tier.B, Effect.Now)
                { Choices = new[] { "TR", "TL", "BR", "BL" } },

            D("HazardMapOnline", SettingKind.Bool, typeof(bool), true, "hazard", Tier.B, Effect.NextOpen),
            new SettingDef("HazardMapLayer", SettingKind.Choice, typeof(string), "osm", "hazard", Tier.B, Effect.NextOpen)
                { Choices = new[] { "osm", "sat", "topo" } },
            new SettingDef("HazardMapOpacity", SettingKind.Int, typeof(int), 60, "hazard", Tier.B, Effect.NextOpen) { Min = 0, Max = 100 },
        }
        .Concat(ChecklistFieldKeys.Select(k => D(k, SettingKind.Bool, typeof(bool), true, "controls", effect: Effect.NextReport)))
        .Concat(LoadColours.Select(c => D(c.Key, SettingKind.ColourRgb, typeof(Color), c.Value, "appearance", effect: Effect.NextOpen)))
        .ToArray();

        /// <summary>
        /// Declared after All for the same initialisation-order reason. ToDictionary throws on a
        /// repeated key, so adding a row whose key is already used makes the class fail on first
        /// use. The ordinal comparer makes keys case-sensitive: Find("ShowFooter") gives null while
        /// Find("showFooter") finds the row.
        /// </summary>
        private static readonly Dictionary<string, SettingDef> byKey = All.ToDictionary(d => d.Key, StringComparer.Ordinal);

        /// <summary>The definition of a key, or null when the catalogue has none.</summary>
        public static SettingDef Find(string key) => key != null && byKey.TryGetValue(key, out var d) ? d : null;
    }
}
