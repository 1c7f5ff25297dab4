/*
 * Keeps the settings dialog's state apart from the controls: which pages, cards and rows show,
 * what differs from what is stored, and what OK writes. Visibility runs from card (beta flag) to
 * row (fact rows need the host to keep settings through updates) to backing (cache, IO and tier-B
 * rows need the host to offer their key). Every edit, reset, revert and OK goes to the Session
 * first and then raises Changed, so listeners always read the updated session. Search and the
 * empty-state hint share one text folding, Norm, for both query and row text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanleVan.SettingsCenter.Model;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>
    /// The dialog's whole state, free of WPF: what is on the page, what has
    /// changed, what OK will write and how a search reads.
    /// </summary>
    public sealed class SettingsViewModel
    {
        public SettingsViewModel(SettingsSession session, ISettingsHost host)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
            Host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public SettingsSession Session { get; }
        public ISettingsHost Host { get; }
        public string Page { get; set; } = "general";

        /// <summary>A beta card shows to beta users only.</summary>
        public bool IsVisible(CardSpec card) => !card.Beta || Host.IsBetaUser;

        /// <summary>
        /// A row shows only when its card shows, so hiding a beta card hides all its rows even if
        /// they pass the other checks.
        /// </summary>
        public bool IsVisible(RowSpec row)
        {
            if (!IsVisible(SettingsLayout.CardOf(row)))
                return false;
            if (row.Kind == RowKind.Fact && !Host.SettingsSurviveUpdates)
                return false;
            return Backed(row);
        }

        /// <summary>A card whose rows are all hidden has nothing under its heading.</summary>
        public IEnumerable<CardSpec> VisibleCards(PageSpec page)
        {
            // Cards with no visible row are dropped, and a page with no such card is treated as
            // hidden as well.
            return page.Cards.Where(c => IsVisible(c) && c.Rows.Any(IsVisible));
        }

        public bool IsVisible(PageSpec page) => VisibleCards(page).Any();

        /// <summary>
        /// Cache and IO rows, and rows whose definition is tier B, show only when the host offers
        /// their key; all other rows need no backing.
        /// </summary>
        private bool Backed(RowSpec row)
        {
            if (row.Kind == RowKind.Cache || row.Kind == RowKind.Io)
                return Host.Offers(row.Key);
            if (row.Def != null && row.Def.Tier == Tier.B)
                return Host.Offers(row.Key);
            return true;
        }

        public bool IsEnabled(RowSpec row)
        {
            // EnabledBy must name a setting whose session value is a bool, or the cast throws; a
            // null EnabledBy means always enabled.
            return row.EnabledBy == null || (bool)Session.Get(row.EnabledBy);
        }

        /// <summary>
        /// Rows that span several keys, such as a checklist, count as changed when any one of their
        /// keys changed.
        /// </summary>
        public bool RowChanged(RowSpec row) => SettingsLayout.KeysOf(row).Any(Session.IsChanged);

        /// <summary>Every visible row that has changed.</summary>
        public IReadOnlyList<RowSpec> ChangedRows =>
            SettingsLayout.AllRows.Where(r => IsVisible(r) && RowChanged(r)).ToList();

        /// <summary>
        /// Hidden rows never mark a page as changed, even if their keys differ from what is stored.
        /// </summary>
        public bool PageHasChanges(PageSpec page) =>
            page.Rows.Any(r => IsVisible(r) && RowChanged(r));

        public void Set(string key, object value)
        {
            Session.Set(key, value);
            Raise();
        }

        public void ResetPage()
        {
            Session.ResetPage(Page);
            Raise();
        }

        public void ResetAll()
        {
            Session.ResetAll();
            Raise();
        }

        public void Revert()
        {
            Session.Revert();
            Raise();
        }

        public (IReadOnlyList<SettingWrite> Writes, bool? MenuStyleChange) Ok()
        {
            // The menu style change is read before Apply runs, so the returned pair describes the
            // same pending edits the writes came from.
            var style = Session.MenuStyleChange;
            var writes = Session.Apply();
            Raise();
            return (writes, style);
        }

        /// <summary>Folds Arabic letters, half-spaces, case and whitespace for matching.</summary>
        public static string Norm(string s) => string.Join(" ",
            (s ?? "")
                .Replace('ي', 'ی').Replace('ك', 'ک').Replace('\u200C', ' ')
                .ToLowerInvariant()
                .Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries));

        public static IReadOnlyList<string> Tokens(string q) =>
            Norm(q).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// A row matches when every token is a substring of its folded label, hint, keywords, card
        /// title and page title together; an empty or blank query returns no pages, and pages with
        /// no hits are left out.
        /// </summary>
        public IReadOnlyList<KeyValuePair<PageSpec, IReadOnlyList<RowSpec>>> Search(string query)
        {
            var tokens = Tokens(query);
            var result = new List<KeyValuePair<PageSpec, IReadOnlyList<RowSpec>>>();
            if (tokens.Count == 0)
                return result;
            foreach (var page in SettingsLayout.Pages)
            {
                var hit = new List<RowSpec>();
                foreach (var card in page.Cards.Where(IsVisible))
                    foreach (var row in card.Rows.Where(IsVisible))
                    {
                        var hay = Norm(string.Join(" ",
                            row.Label, row.Hint, row.Keywords, card.Title, page.Title));
                        if (tokens.All(t => hay.Contains(t)))
                            hit.Add(row);
                    }
                if (hit.Count > 0)
                    result.Add(new KeyValuePair<PageSpec, IReadOnlyList<RowSpec>>(page, hit));
            }
            return result;
        }

        /// <summary>The candidates that would actually find something in this
        /// dialog, in order, at most three.</summary>
        public IReadOnlyList<string> SearchExamples() =>
            SearchExampleCandidates.Where(c => Search(c).Count > 0).Take(3).ToList();

        /// <summary>The empty state's suggestion.</summary>
        public string SearchSuggestion()
        {
            var words = SearchExamples();
            // With three words a, b and c this gives «a»، «b» یا «c»; with none, the message
            // carries no example.
            var list = words.Count == 0 ? ""
                : words.Count == 1 ? Quote(words[0])
                : string.Join("، ", words.Take(words.Count - 1).Select(Quote)) + " یا " + Quote(words[words.Count - 1]);
            return list.Length == 0
                ? "عبارت دیگری را امتحان کنید."
                : "عبارت دیگری را امتحان کنید؛ مثلا " + list + ".";
        }

        /// <summary>The value as a person would say it; stored is the value on disk.</summary>
        public string Describe(RowSpec row, bool stored)
        {
            // A checklist is described as a count of its fields that are on, read from either the
            // stored or the current values.
            if (row.Kind == RowKind.Checklist)
            {
                int on = SettingsCatalog.ChecklistFieldKeys.Count(k => (bool)(stored ? Session.Stored(k) : Session.Get(k)));
                return on + " ردیف";
            }
            if (row.Kind == RowKind.LoadColours)
            {
                // This counts colours whose current value differs from the stored one, so the
                // stored side has only a fixed label and no count.
                int changed = SettingsCatalog.LoadColours.Count(c => !Equals(Session.Get(c.Key), Session.Stored(c.Key)));
                return stored ? "پیش از تغییر" : changed + " رنگ";
            }
            var def = row.Def;
            var v = stored ? Session.Stored(row.Key) : Session.Get(row.Key);
            switch (def.Kind)
            {
                case SettingKind.Bool:
                case SettingKind.InvertedBool:
                    return (bool)v ? "روشن" : "خاموش";
                case SettingKind.MenuStyle:
                    return (bool)v ? "مدرن" : "کلاسیک";
                case SettingKind.Minutes:
                    return Convert.ToString(v, CultureInfo.InvariantCulture) + " دقیقه";
                case SettingKind.Int:
                    // For BackupKeepCount, zero means no limit; every other Int setting is shown
                    // as a percentage.
                    return row.Key == "BackupKeepCount"
                        ? ((int)v == 0 ? "نامحدود" : Convert.ToString(v, CultureInfo.InvariantCulture))
                        : Convert.ToString(v, CultureInfo.InvariantCulture) + "%";
                case SettingKind.Double:
                    // A value within 1e-9 of 1.0 reads as normal; otherwise 1.256 is formatted as
                    // "1.26" by the 0.## pattern.
                    return Math.Abs((double)v - 1.0) < 1e-9
                        ? "عادی"
                        : ((double)v).ToString("0.##", CultureInfo.InvariantCulture) + " برابر";
                case SettingKind.Text:
                    return "«" + Convert.ToString(v) + "»";
                case SettingKind.Hex:
                case SettingKind.ColourRgb:
                    return "#" + Convert.ToString(v);
                case SettingKind.Choice:
                    // The toast corner is looked up in Corners, and a code missing there throws;
                    // other choices use the option's label, falling back to the raw stored value
                    // when none is found.
                    return row.Key == "ToastCorner"
                        ? Corners[(string)v]
                        : (row.Options.FirstOrDefault(o => o.Key == (string)v).Value ?? (string)v);
                case SettingKind.Palette:
                    var p = (PaletteValue)v;
                    return p.Choice == PaletteValue.Custom ? "سفارشی"
                        : p.Choice == PaletteValue.Mixed ? "ترکیبی"
                        : Palettes.Find(p.Choice).NameFa;
                default:
                    return "";
            }
        }

        /// <summary>The search examples to try, in order.</summary>
        public static readonly IReadOnlyList<string> SearchExampleCandidates =
            new[] { "رنگ", "پشتیبان", "PDF", "فوتر", "قفل" };

        /// <summary>
        /// Keys are the four corner codes a ToastCorner value can take.
        /// </summary>
        private static readonly Dictionary<string, string> Corners =
            new Dictionary<string, string>
            {
                ["TR"] = "بالا، راست",
                ["TL"] = "بالا، چپ",
                ["BR"] = "پایین، راست",
                ["BL"] = "پایین، چپ",
            };

        internal static string Quote(string s) => "«" + s + "»";

        public event EventHandler Changed;
        /// <summary>
        /// Handlers run synchronously, once per mutating call, after the session has changed.
        /// </summary>
        private void Raise() => Changed?.Invoke(this, EventArgs.Empty);
    }
}
