using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.VisualBasic;
using LanleVan.ProjectInfo.Schema;
using KMDataBase;

namespace LanleVan.ProjectInfo.Model
{
    /// <summary>One user-defined row of the project-info table.</summary>
    public sealed class UserRow
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public bool Print { get; set; }
        public UserRow()
        {
        }
    }

    /// <summary>
    /// The project's project-info record in window-free form: what the window edits, loadable from and
    /// savable into KMData, with the operations below.
    /// </summary>
    public sealed class ProjectInfoRecord
    {
        private readonly DesignSpectrumFunction mSpectrum;
        private readonly int mStoryCount;
        /// <summary>
        /// Keys are ordinal here, while store names are matched to keys case-insensitively through
        /// Match.
        /// </summary>
        private readonly Dictionary<string, FieldState> mFields = new Dictionary<string, FieldState>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> mDropped = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Rho boxes whose "1.3" fell to another item on leaving Edition 5, so the choice can be
        /// restored on return.
        /// </summary>
        private readonly HashSet<string> mRhoDemoted = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>The user rows, loaded from, and saved to, the store.</summary>
        public List<UserRow> UserRows { get; } = new List<UserRow>();

        private ProjectInfoRecord(ClassicLists lists, DesignSpectrumFunction spectrum)
        {
            mSpectrum = spectrum;
            mStoryCount = lists.Stories.Count;
            foreach (var spec in ProjectInfoSchema.Fields)
            {
                // Story and lateral-system fields take the program's lists; the rest use the
                // schema's fixed items.
                var items = spec.Source == ListSource.Stories ? lists.Stories
                    : spec.Source == ListSource.LateralSystems ? lists.LateralSystems
                    : spec.Items;
                mFields.Add(spec.Key, new FieldState(spec, items));
            }
        }

        /// <summary>Every field, schema order.</summary>
        public IEnumerable<FieldState> Fields => ProjectInfoSchema.Fields.Select(f => mFields[f.Key]);

        /// <summary>The state of one field by identity key.</summary>
        public FieldState this[string key] => mFields[key];

        /// <summary>Saved values whose text is in no item list, by field key.</summary>
        public IReadOnlyDictionary<string, string> Dropped => mDropped;

        /// <summary>
        /// True while the edition box shows the Edition-5 item.
        /// </summary>
        public bool ShowsEdition5 => string.Equals(this["Eq2800RevisionNoCbx"].Text,
            ProjectInfoSchema.EditionV5Text, StringComparison.Ordinal);
        /// <summary>
        /// Loads a project's store into a fresh record: every recognized field from its saved value, the
        /// design rows recomputed, the user rows read, an unchosen edition defaulted to Edition 5, the rho
        /// lists synchronized and an empty Y base level taken from the X one.
        /// </summary>
        public static ProjectInfoRecord Load(KMData store, ClassicLists lists, DesignSpectrumFunction spectrum)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }
            if (lists == null)
            {
                throw new ArgumentNullException(nameof(lists));
            }

            var record = new ProjectInfoRecord(lists, spectrum);
            if (store.ListOfObjects != null)
            {
                foreach (var obj in store.ListOfObjects)
                {
                    if (obj == null)
                    {
                        continue;
                    }
                    // Store names match schema keys case-insensitively; unknown objects are
                    // skipped here, and SaveInto keeps them.
                    var field = record.Match(obj.Name);
                    if (field == null)
                    {
                        continue;
                    }
                    if (field.Spec.Kind == FieldKind.Check)
                    {
                        // Both "True" and the Persian "yes" load as checked, matched
                        // case-insensitively.
                        field.Checked = ClassicRules.TextEquals(obj.value, "True")
                            || ClassicRules.TextEquals(obj.value, "بله");
                    }
                    else
                    {
                        // Stored importance values are turned back into their shown item text
                        // before the field is filled.
                        var shown = ClassicRules.ImportanceShownValue(field.Spec.Key, obj.value);
                        SetText(field, shown);
                        // A fixed-list text not among the items is remembered rather than
                        // discarded, so it can be reported.
                        if (field.Spec.Kind == FieldKind.FixedList && !string.IsNullOrEmpty(shown)
                            && ClassicRules.FindItemIgnoreCase(field.Items, shown) < 0)
                        {
                            record.mDropped[field.Spec.Key] = shown;
                        }
                    }
                    field.Print = obj.IsOnPrint;
                }
            }
            // After loading the base values.
            record.RecomputeDesignRows();
            if (store.ListOfUserObjects != null)
            {
                foreach (var obj in store.ListOfUserObjects)
                {
                    if (obj == null)
                    {
                        continue;
                    }
                    record.UserRows.Add(new UserRow
                    {
                        Label = obj.LableName,
                        Value = obj.value,
                        Print = obj.IsOnPrint,
                    });
                }
            }

            // An edition never stored defaults to Edition 5, written through the box itself.
            var edition = record["Eq2800RevisionNoCbx"];
            if (edition.SelectedIndex < 0 && string.IsNullOrWhiteSpace(edition.Text))
            {
                // IndexOf gives -1 if the Edition-5 text is not listed, which leaves the box
                // empty.
                edition.Select(edition.Items.IndexOf(ProjectInfoSchema.EditionV5Text));
            }
            record.SyncRhoLists();
            // After the sync, so a saved rho that the edition lists gets selected.
            foreach (var key in ProjectInfoSchema.RhoKeys)
            {
                var obj = store.FIND(key);
                if (obj?.value != null)
                {
                    record.SelectRhoIfListed(record[key], obj.value);
                }
            }
            // An empty Y base level follows the X one.
            var yBase = record["YBaseLevelCbx"];
            var xBase = record["BaseLevelCbx"];
            if (yBase.Text.Length == 0)
            {
                // When the X box has no selection, Select(-1) leaves Y empty too.
                yBase.Select(xBase.SelectedIndex);
            }
            // A dropped text the field shows after all is no longer dropped.
            foreach (var droppedKey in record.mDropped.Keys.ToList())
            {
                // Entries whose text ended up shown anyway (through the rho sync or the default
                // above) are removed.
                if (ClassicRules.TextEquals(record[droppedKey].Text, record.mDropped[droppedKey]))
                {
                    record.mDropped.Remove(droppedKey);
                }
            }
            return record;
        }

        /// <summary>
        /// Brings a project's saved project-info over a record the window has been editing. Fields the
        /// store holds come fresh from it; the others keep the live record's state and its
        /// <see cref="Dropped"/> entries. The rho lists and design rows are then resynced and the live
        /// user rows kept.
        /// </summary>
        public static ProjectInfoRecord LoadPluginOver(KMData store, ClassicLists lists, DesignSpectrumFunction spectrum, ProjectInfoRecord current)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }
            // A full Load first, then fields the store lacks are overwritten from the live record.
            var record = Load(store, lists, spectrum);
            // Only fields the store actually names count as fresh; the same case-insensitive Match
            // as in Load is used.
            var storeKeys = new HashSet<string>(
                (store.ListOfObjects ?? new List<KMData.MyObj>())
                    .Select(o => o == null ? null : record.Match(o.Name))
                    .Where(f => f != null)
                    .Select(f => f.Spec.Key),
                StringComparer.Ordinal);
            foreach (var f in record.Fields)
            {
                if (storeKeys.Contains(f.Spec.Key))
                {
                    continue; // loaded fresh from the store
                }
                var live = current[f.Spec.Key];
                f.Text = live.Text;
                f.Checked = live.Checked;
                f.Print = live.Print;
                // SelectedIndex is copied raw; the item lists come from the same lists, so indexes
                // line up before the rho sync.
                f.SelectedIndex = live.SelectedIndex;
                f.NumberValue = live.NumberValue;
                if (current.mDropped.TryGetValue(f.Spec.Key, out var droppedText))
                {
                    record.mDropped[f.Spec.Key] = droppedText;
                }
                else
                {
                    record.mDropped.Remove(f.Spec.Key);
                }
            }
            // Rho sync runs after the merge, since the edition may have come from the live record.
            record.SyncRhoLists();
            record.RecomputeDesignRows();
            record.UserRows.Clear();
            // The live user rows replace those just read from the store.
            record.UserRows.AddRange(current.UserRows);
            return record;
        }

        /// <summary>
        /// Rebuilds the record's <see cref="UserRows"/> from the store.
        /// </summary>
        public void ReloadUserRows(KMData store)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }
            UserRows.Clear();
            foreach (var obj in store.ListOfUserObjects ?? new List<KMData.MyObj>())
            {
                if (obj == null)
                {
                    continue;
                }
                UserRows.Add(new UserRow
                {
                    Label = obj.LableName,
                    Value = obj.value,
                    Print = obj.IsOnPrint,
                });
            }
        }

        /// <summary>
        /// Writes the record into a project's store: every field as a fresh object in schema order, followed
        /// by the store's other objects; the user rows that have a label; and the image path and report
        /// files when given.
        /// </summary>
        public void SaveInto(KMData live, string loadedImagePath = null, Dictionary<string, string> reportFiles = null)
        {
            if (live == null)
            {
                throw new ArgumentNullException(nameof(live));
            }
            // A copy, because the store's list is replaced below.
            var previousObjects = new List<KMData.MyObj>(live.ListOfObjects ?? new List<KMData.MyObj>());
            var objects = new List<KMData.MyObj>();

            foreach (var field in Fields)
            {
                string value;
                if (field.Spec.Kind == FieldKind.Check)
                {
                    value = field.Checked ? "True" : "False";
                }
                else
                {
                    // Numeric text is stored with slashes turned into dots; other text goes
                    // through the importance mapping.
                    value = ClassicRules.IsNumeric(field.Text)
                        ? field.Text.Replace("/", ".")
                        : ClassicRules.ImportanceStoredValue(field.Spec.Key, field.Text);
                }
                objects.Add(new KMData.MyObj
                {
                    Name = field.Spec.Key,
                    value = value,
                    LableName = field.Spec.StoredLabel,
                    IsOnPrint = field.Print,
                });
            }

            var provided = new HashSet<string>(objects.Select(o => o.Name), StringComparer.Ordinal);
            foreach (var previous in previousObjects)
            {
                if (previous == null || string.IsNullOrEmpty(previous.Name))
                {
                    continue;
                }
                // The Add both checks and records the name, so each name is written once and the
                // fresh schema objects win over old ones.
                if (Match(previous.Name) == null && provided.Add(previous.Name))
                {
                    objects.Add(previous);
                }
            }

            live.ListOfObjects = objects;

            var userRows = new List<KMData.MyObj>();
            foreach (var row in UserRows)
            {
                // Rows without a label are dropped on save; their values are lost.
                if (row.Label == null || ClassicRules.TextEquals(row.Label, ""))
                {
                    continue;
                }
                userRows.Add(new KMData.MyObj { LableName = row.Label, value = row.Value, IsOnPrint = row.Print });
            }
            live.ListOfUserObjects = userRows;

            // A null path leaves the stored image untouched instead of clearing it.
            if (loadedImagePath != null)
            {
                live.ImagePath = loadedImagePath;
            }

            // Report files only for callers that supply them.
            if (reportFiles != null)
            {
                live.ListOfReportFiles = reportFiles;
            }
        }

        /// <summary>
        /// Recomputes the Edition-5 design rows (SDS, SD1 and the seismic design category) from the Ss and
        /// S1 boxes, the soil class and the importance group. Nothing changes while an input is missing or
        /// not a number.
        /// </summary>
        public void RecomputeDesignRows()
        {
            if (mSpectrum == null)
            {
                return;
            }
            if (!ClassicRules.TryParseLocalizedNumber(this["V5_Ss_Tbx"].Text, out var ss)
                || !ClassicRules.TryParseLocalizedNumber(this["V5_S1_Tbx"].Text, out var s1))
            {
                return; // box not valid numerically yet
            }

            var soilClass = this["V5_Soil_Cbx"].Text.Trim();
            var group = ClassicRules.ImportanceGroupOfItem(this["V5_Importance_Cbx"].Text);
            // A zero or negative Ss is treated as not entered yet, so the previous rows stay.
            if (soilClass.Length == 0 || group == 0 || ss <= 0)
            {
                return; // no soil class or importance group yet
            }

            // A null result from the spectrum function clears all three rows.
            var rows = mSpectrum(ss, s1, soilClass, group);
            var f = System.Globalization.CultureInfo.InvariantCulture;
            // The rows are formatted invariantly with up to four decimals, so 0.83333 shows as
            // "0.8333".
            this["V5_Sds"].Text = rows == null ? "" : rows.Sds.ToString("0.####", f);
            this["V5_SD1"].Text = rows == null ? "" : rows.Sd1.ToString("0.####", f);
            this["V5_SDC"].Text = rows == null ? "" : rows.Sdc.ToString(f);
        }

        private FieldState Match(string name)
        {
            foreach (var spec in ProjectInfoSchema.Fields)
            {
                // The first key that matches case-insensitively wins.
                if (ClassicRules.TextEquals(spec.Key, name))
                {
                    return mFields[spec.Key];
                }
            }
            return null;
        }

        private static void SetText(FieldState f, string value)
        {
            switch (f.Spec.Kind)
            {
                case FieldKind.Text:
                    f.Text = value ?? "";
                    break;

                case FieldKind.Numeric:
                    {
                        f.Text = ClassicRules.NumericBoxText(value, f.NumberValue, f.Spec.Minimum, f.Spec.Maximum,
                            f.Spec.DecimalPlaces, out var adopted);
                        f.NumberValue = adopted;
                        break;
                    }

                case FieldKind.EditableList:
                    if (value == null)
                    {
                        f.Select(-1);
                    }
                    else
                    {
                        var valueIndex = ClassicRules.FindItemIgnoreCase(f.Items, value);
                        if (valueIndex < 0)
                        {
                            f.Select(-1);
                            // Selection is set first because Select(-1) blanks the text; the typed
                            // value is then written back.
                            f.Text = value; // kept as typed text
                        }
                        else
                        {
                            f.Select(valueIndex);
                        }
                    }
                    break;

                case FieldKind.FixedList:
                    if (value == null)
                    {
                        f.Select(-1);
                    }
                    else
                    {
                        var valueIndex = ClassicRules.FindItemIgnoreCase(f.Items, value);
                        if (valueIndex >= 0)
                        {
                            f.Select(valueIndex);
                        }
                        // else: left as it was; Load records the text in Dropped.
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects the Edition-5 or Edition-4 item and resyncs the rho lists; true when a rho selection was
        /// demoted.
        /// </summary>
        public bool SwitchEdition(bool v5)
        {
            var editionBox = this["Eq2800RevisionNoCbx"];
            editionBox.Select(editionBox.Items.IndexOf(v5 ? ProjectInfoSchema.EditionV5Text : ProjectInfoSchema.EditionV4Text));
            return SyncRhoLists();
        }

        /// <summary>
        /// Why saving is refused, or null: a negative period, or a penthouse count on a model with at most
        /// two stories, which is then reset to zero.
        /// </summary>
        public string SaveRefusal()
        {
            var period = PeriodRefusal();
            if (period != null)
            {
                return period;
            }

            var penthouses = this["KharposhteNoNumericUpDown"];
            // With at most two stories a nonzero penthouse count is zeroed and this save is
            // refused, so a second save goes through.
            if (mStoryCount <= 2 && penthouses.NumberValue != decimal.Zero)
            {
                penthouses.Text = ClassicRules.NumericBoxText("0", penthouses.NumberValue, penthouses.Spec.Minimum, penthouses.Spec.Maximum,
                    penthouses.Spec.DecimalPlaces, out var adopted);
                penthouses.NumberValue = adopted;
                return "مدل تنها یک سقف سازه\u200Cای دارد؛ بنابراین تعداد خرپشته صفر شد. برای ذخیره، «ذخیره» را دوباره بزنید.";
            }
            return null;
        }

        /// <summary>
        /// Refuses a negative analytical period in either direction, or returns null.
        /// </summary>
        public string PeriodRefusal()
        {
            // Val reads the leading number and gives 0 for non-numeric text, so only a parsed
            // negative value refuses.
            if (Conversion.Val(this["AnalyticalTxTbx"].Text) < 0 || Conversion.Val(this["AnalyticalTyTbx"].Text) < 0)
            {
                return "دوره تناوب منفی ذخیره نمی\u200Cشود.";
            }
            return null;
        }

        /// <summary>
        /// Adds the Edition-5 rho item "1.3" to each rho list under Edition 5 and removes it otherwise. A
        /// selection of it falls to "1.2" (or the last item) and returns to "1.3" when Edition 5 comes back.
        /// True when a selection was demoted.
        /// </summary>
        private bool SyncRhoLists()
        {
            var v5 = ShowsEdition5;
            var demoted = false;
            foreach (var key in ProjectInfoSchema.RhoKeys)
            {
                var box = this[key];
                var listsRho13 = box.Items.Contains(ProjectInfoSchema.RhoGroup3V5Text);
                if (v5)
                {
                    if (!listsRho13)
                    {
                        box.Items.Add(ProjectInfoSchema.RhoGroup3V5Text);
                    }
                    // "1.3" is restored only if it was demoted earlier and the box still shows
                    // "1.2" unchanged.
                    if (mRhoDemoted.Remove(key) && string.Equals(box.Text, "1.2", StringComparison.Ordinal))
                    {
                        box.Select(box.Items.IndexOf(ProjectInfoSchema.RhoGroup3V5Text));
                    }
                }
                else
                {
                    if (!listsRho13)
                    {
                        continue;
                    }
                    // Only an actual selection of "1.3" is demoted; "1.3" typed as free text does
                    // not count.
                    var held = string.Equals(box.Text, ProjectInfoSchema.RhoGroup3V5Text, StringComparison.Ordinal)
                        && box.SelectedIndex >= 0;
                    box.Items.Remove(ProjectInfoSchema.RhoGroup3V5Text);
                    if (held)
                    {
                        var fallback = box.Items.IndexOf("1.2");
                        // The last item is the fallback when "1.2" is missing; an empty list gives
                        // -1 and clears the box.
                        box.Select(fallback >= 0 ? fallback : box.Items.Count - 1);
                        mRhoDemoted.Add(key);
                        demoted = true;
                    }
                    else if (box.SelectedIndex >= box.Items.Count)
                    {
                        box.Select(-1);
                    }
                }
            }
            return demoted;
        }

        /// <summary>
        /// Selects the saved rho when its trimmed text is listed; otherwise the box is left as it is.
        /// </summary>
        private void SelectRhoIfListed(FieldState box, string savedValue)
        {
            if (string.IsNullOrWhiteSpace(savedValue))
            {
                return;
            }
            // An exact, case-sensitive match on the trimmed text; unlisted values leave the synced
            // selection alone.
            var index = box.Items.IndexOf(savedValue.Trim());
            if (index < 0)
            {
                return;
            }
            if (box.SelectedIndex == index)
            {
                return;
            }
            box.Select(index);
        }
    }
}
