/*
 * Backs the project-information window. Load builds one field view model per layout key, wrapping
 * the matching state of a ProjectInfoRecord read from the host store, and groups them into
 * sections and cards. Every edit goes back through FieldChanged, which marks the window dirty and
 * runs any per-key side effect. It then calls Refresh, which re-evaluates visibility and missing
 * inputs, rebuilds the review list and the booklet preview, and reapplies the search. Commands
 * hand dialogs, saving, import, export and sub-windows to the host; anything that replaces the
 * record calls Load again, so field objects held from before a reload no longer belong to the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using LanleVan.ProjectInfo.Host;
using LanleVan.ProjectInfo.Layout;
using LanleVan.ProjectInfo.Model;
using LanleVan.ProjectInfo.Schema;
using KMDataBase;

namespace LanleVan.ProjectInfo.ViewModel
{
    /// <summary>
    /// Property changes go out through Observable's Set and Changed. The pane pages listen to
    /// PaneDataChanged, and the view listens to the request events for navigation, closing and the
    /// classic window.
    /// </summary>
    public sealed class ProjectInfoViewModel : Observable
    {
        /// <summary>
        /// Supplies the store, story lists, design spectrum, dialogs, notifications and the actual
        /// save, import and export.
        /// </summary>
        private readonly IProjectInfoHost mHost;
        /// <summary>
        /// When the constructor gets no layout, WindowLayout.Load supplies one.
        /// </summary>
        private readonly WindowLayout mLayout;

        /// <summary>
        /// Replaced on every Load. Each FieldViewModel wraps mRecord[key], so all field view models
        /// are rebuilt whenever the record changes.
        /// </summary>
        private ProjectInfoRecord mRecord;
        /// <summary>
        /// Filled only by Make, which uses Add. A key that appears twice in the layout therefore
        /// throws an ArgumentException while loading.
        /// </summary>
        private readonly Dictionary<string, FieldViewModel> mFields = new Dictionary<string, FieldViewModel>(StringComparer.Ordinal);

        private bool mDirty;
        /// <summary>
        /// True when the stored edition is blank or was dropped as unrecognised. SetEdition or a
        /// successful Save clears it.
        /// </summary>
        private bool mEditionUnset;
        private bool mBusy;
        private int mTab;
        private string mSearch = "";
        private string mStatus;
        /// <summary>
        /// Kept as a Command rather than an ICommand so Load and storey edits can call Requery when
        /// the storey order changes.
        /// </summary>
        private readonly Command mOk;
        /// <summary>
        /// Empty when the stored edition was recognised or absent. EditionUnsetText and the info
        /// review item choose their wording from its length.
        /// </summary>
        private string mEditionUnrecognised = "";    // ویرایشی که بود و شناخته نشد

        /// <summary>
        /// The X key of the matrix row that Refresh locks to ScalingLockText while edition 5 is
        /// shown.
        /// </summary>
        public const string ScalingKeyX = "HampXComboBox";
        public const string ScalingLockText = "1.0";
        public const string ScalingLockNote = "ویرایش 5: بدون ضریب کاهش";
        public const string ScalingLockTip = "ویرایش 5 استاندارد 2800: برش پایه طیفی به برش پایه استاتیکی معادل رسانده می\u200cشود، یعنی ضریب همپایه\u200cسازی 1 است. ضرایب 0.85 و 0.9 مربوط به ویرایش 4 هستند و پنجره همپایه\u200cسازی در ویرایش 5 آن\u200cها را به کار نمی\u200cبرد.";

        /// <summary>
        /// These collections are cleared and refilled in place, never replaced, so bindings keep
        /// pointing at the same instances.
        /// </summary>
        public ObservableCollection<SectionViewModel> Sections { get; } = new ObservableCollection<SectionViewModel>();
        public ObservableCollection<UserRowViewModel> UserRows { get; } = new ObservableCollection<UserRowViewModel>();
        public ObservableCollection<ReviewItem> Review { get; } = new ObservableCollection<ReviewItem>();
        public ObservableCollection<PreviewRow> Preview { get; } = new ObservableCollection<PreviewRow>();

        private string mPreviewTitle = "";
        private string mPreviewClient = "";
        private string mPreviewConsultant = "";
        private string mPreviewImage;

        public ObservableCollection<SearchHit> SearchHits { get; } = new ObservableCollection<SearchHit>();
        /// <summary>
        /// -1 means no hit is selected. ApplySearch resets it to 0 whenever there is at least one
        /// hit.
        /// </summary>
        private int    mSelectedHit = -1;
        private bool   mSearchOpen;

        /// <summary>
        /// Every command is created before Load runs, because Load ends with mOk.Requery and field
        /// view models may already use commands.
        /// </summary>
        public ProjectInfoViewModel(IProjectInfoHost host, WindowLayout layout = null)
        {
            mHost = host ?? throw new ArgumentNullException("host");
            mLayout = layout ?? WindowLayout.Load();

            SetEditionV4Command = new Command(_ => SetEdition(false));
            SetEditionV5Command = new Command(_ => SetEdition(true));

            SaveCommand   = new Command(_ => Save(false));
            // OK is disabled while StoreyOrderProblem returns a message. SaveCommand has no such
            // condition and leaves refusals to Save.
            mOk           = new Command(_ => Save(true), () => StoreyOrderProblem() == null);
            OkCommand     = mOk;
            CancelCommand = new Command(_ => Cancel());
            ClassicCommand    = new Command(_ => Classic());
            AddUserRowCommand = new Command(_ => AddUserRow());
            // Adds an empty row and then moves to the custom-rows section so the new row is
            // visible.
            AddUserRowAndShowCommand = new Command(_ => { AddUserRow(); ShowUserRows(); });
            JumpCommand   = new Command(k => Jump(k as string));
            // Parameters that are not a SectionViewModel are ignored.
            SelectSectionCommand = new Command(s => { var sec = s as SectionViewModel; if (sec != null) SelectSection(sec); });

            ReloadFromModelCommand = new Command(_ => ReloadFromModel());
            ImportAllCommand       = new Command(_ => ImportFromFile(ImportScope.All));
            ImportPluginCommand    = new Command(_ => ImportFromFile(ImportScope.PluginFields));
            ImportUserCommand      = new Command(_ => ImportFromFile(ImportScope.UserRows));
            ExportCommand          = new Command(_ => Export());
            DeleteAllCommand       = new Command(_ => DeleteAll());
            DeletePluginValuesCommand = new Command(_ => DeletePluginValues());
            DeleteUserValuesCommand   = new Command(_ => DeleteUserValues());
            DeleteUserRowsCommand     = new Command(_ => DeleteUserRows());
            PrintAllPluginCommand  = new Command(_ => SetPluginPrint(true));
            PrintNoPluginCommand   = new Command(_ => SetPluginPrint(false));
            PrintAllUserCommand    = new Command(_ => SetUserPrint(true));
            PrintNoUserCommand     = new Command(_ => SetUserPrint(false));
            PickImageCommand       = new Command(_ => PickImage());
            BookletCommand         = new Command(_ => Booklet());

            // Load fills the fields, sections and review before the view binds to them.
            Load();
        }

        public System.Windows.Input.ICommand ReloadFromModelCommand { get; }
        public System.Windows.Input.ICommand ImportAllCommand { get; }
        public System.Windows.Input.ICommand ImportPluginCommand { get; }
        public System.Windows.Input.ICommand ImportUserCommand { get; }
        public System.Windows.Input.ICommand ExportCommand { get; }
        public System.Windows.Input.ICommand DeleteAllCommand { get; }
        public System.Windows.Input.ICommand DeletePluginValuesCommand { get; }
        public System.Windows.Input.ICommand DeleteUserValuesCommand { get; }
        public System.Windows.Input.ICommand DeleteUserRowsCommand { get; }
        public System.Windows.Input.ICommand PrintAllPluginCommand { get; }
        public System.Windows.Input.ICommand PrintNoPluginCommand { get; }
        public System.Windows.Input.ICommand PrintAllUserCommand { get; }
        public System.Windows.Input.ICommand PrintNoUserCommand { get; }
        public System.Windows.Input.ICommand PickImageCommand { get; }
        public System.Windows.Input.ICommand BookletCommand { get; }
        public System.Windows.Input.ICommand AddUserRowAndShowCommand { get; }

        // ---------- هویت پروژه ----------

        public string Title    { get { return "اطلاعات پروژه"; } }
        public string Subtitle { get { return "آنچه اینجا ثبت می\u200cشود کنار مدل ذخیره و در دفترچه محاسبات چاپ می\u200cشود."; } }

        public string ModelName { get { return mHost.ModelName; } }
        public string ProjectFileName { get { return mHost.ProjectFileName; } }

        // ---------- ویرایش استاندارد ----------

        public bool IsV5 { get { return mRecord.ShowsEdition5; } }
        /// <summary>
        /// Both flags come from the record's ShowsEdition5, so they always disagree.
        /// </summary>
        public bool IsV4 { get { return !mRecord.ShowsEdition5; } }

        public bool EditionUnset { get { return mEditionUnset; } }

        public string EditionUnsetText
        {
            // When a dropped edition value exists, the text says the stored edition was not
            // recognised; otherwise it says none was set. In both cases edition 5 is assumed.
            get { return mEditionUnrecognised.Length > 0 ? "ویرایش ثبت\u200cشده شناخته نشد: ویرایش 5 فرض شد" : "تعیین نشده: ویرایش 5 فرض شد"; }
        }

        public System.Windows.Input.ICommand SetEditionV4Command { get; }
        public System.Windows.Input.ICommand SetEditionV5Command { get; }

        public string SearchText
        {
            get { return mSearch; }
            // A null value is stored as "". Passing fromTyping lets the search popup open when the
            // text has changed.
            set { if (Set(ref mSearch, value ?? "")) ApplySearch(true); }
        }

        public bool IsDirty
        {
            get { return mDirty; }
            private set { Set(ref mDirty, value); }
        }

        public bool IsBusy
        {
            get { return mBusy; }
            private set { Set(ref mBusy, value); }
        }

        public string Status
        {
            get { return mStatus; }
            private set { Set(ref mStatus, value); }
        }

        public IReadOnlyList<KeyValuePair<string, string>> ReportFiles
        {
            // Builds a new list on every read. A null dictionary in the store gives an empty list.
            get { return (mHost.Store.ListOfReportFiles ?? new Dictionary<string, string>()).ToList(); }
        }

        /// <summary>
        /// Reads ReportFiles again, so it also rebuilds the list.
        /// </summary>
        public bool HasReportFiles { get { return ReportFiles.Count > 0; } }

        public string ImageText
        {
            get { return string.IsNullOrEmpty(mHost.Store.ImagePath) ? "تصویری انتخاب نشده" : mHost.Store.ImagePath; }
        }

        // ---------- فیلدها و بخش\u200cها ----------

        public FieldViewModel this[string key] { get { return mFields[key]; } }

        public IEnumerable<FieldViewModel> AllFields { get { return mFields.Values; } }

        public int SelectedTab
        {
            get { return mTab; }
            set { Set(ref mTab, value); }
        }

        /// <summary>
        /// Items at level "info" are left out, so the edition notice alone keeps ReviewCount at 0
        /// while ReviewIsEmpty is false.
        /// </summary>
        public int ReviewCount { get { return Review.Count(r => r.Level != "info"); } }
        public bool HasReviewCount { get { return ReviewCount > 0; } }
        public bool ReviewIsEmpty { get { return Review.Count == 0; } }

        /// <summary>
        /// Equal to the number of preview rows, which RefreshPreview takes from the booklet page.
        /// </summary>
        public int PrintedCount { get { return Preview.Count; } }
        public bool PreviewIsEmpty { get { return Preview.Count == 0; } }
        public string PrintedText { get { return PrintedCount + " مورد در دفترچه محاسبات چاپ می\u200cشود."; } }

        /// <summary>
        /// سه سطح پیش از ردیف\u200cها: عنوان دفترچه (نام پروژه)، نام کارفرما، نام مشاور. از BookletPage به دست می\u200cآیند.
        /// </summary>
        public string PreviewTitle { get { return mPreviewTitle; } private set { Set(ref mPreviewTitle, value); } }
        public string PreviewClient { get { return mPreviewClient; } private set { Set(ref mPreviewClient, value); } }
        public string PreviewConsultant { get { return mPreviewConsultant; } private set { Set(ref mPreviewConsultant, value); } }
        public string PreviewImagePath { get { return mPreviewImage; } private set { Set(ref mPreviewImage, value); } }

        /// <summary>
        /// Raised at the end of RefreshReview and RefreshPreview so the pane pages can re-read
        /// their payloads.
        /// </summary>
        public event EventHandler PaneDataChanged;

        // ---------- فرمان\u200cها ----------

        public System.Windows.Input.ICommand SaveCommand { get; }
        public System.Windows.Input.ICommand OkCommand { get; }
        public System.Windows.Input.ICommand CancelCommand { get; }
        public System.Windows.Input.ICommand ClassicCommand { get; }
        public System.Windows.Input.ICommand AddUserRowCommand { get; }
        public System.Windows.Input.ICommand JumpCommand { get; }
        public System.Windows.Input.ICommand SelectSectionCommand { get; }

        /// <summary>
        /// The argument is true after a successful Save(true) and false when Cancel closes without
        /// saving.
        /// </summary>
        public event EventHandler<bool> CloseRequested;
        public event EventHandler ClassicRequested;
        public event EventHandler<string> JumpRequested;
        public event EventHandler<string> SectionRequested;

        // ============================ بارگذاری ============================

        private void Load(ProjectInfoRecord record = null)
        {
            // With no record passed, the record is read fresh from the host store, using the
            // host's story lists and a wrapped design spectrum.
            mRecord = record ?? ProjectInfoRecord.Load(mHost.Store, mHost.Lists, new DesignSpectrumFunction(mHost.DesignSpectrum));

            // The raw stored value is read straight from the store. A missing object counts as "".
            string rawEdition = mHost.Store.FIND("Eq2800RevisionNoCbx")?.value ?? "";
            string dropped;
            // TryGetValue leaves dropped null when the record kept the edition value, and the next
            // line turns that into "".
            mRecord.Dropped.TryGetValue("Eq2800RevisionNoCbx", out dropped);
            mEditionUnrecognised = dropped ?? "";
            // For example, a blank stored value gives unset with no unrecognised text. A stored
            // value the record dropped gives unset, and the text names that value.
            mEditionUnset = rawEdition.Trim().Length == 0 || mEditionUnrecognised.Length > 0;

            // The fields are cleared before rebuilding because Make adds keys and would throw on
            // keys left over from the previous load.
            mFields.Clear();
            Sections.Clear();
            UserRows.Clear();

            foreach (SectionLayout sectionLayout in mLayout.Sections)
            {
                var section = new SectionViewModel(sectionLayout);
                foreach (CardLayout cardLayout in sectionLayout.Cards)
                {
                    var card = new CardViewModel(cardLayout);
                    var cardFields = new List<FieldViewModel>();

                    foreach (FieldLayout fieldLayout in cardLayout.Fields)
                    {
                        // Plain fields are both shown on the card and counted in AllFields.
                        FieldViewModel field = Make(fieldLayout.Key, fieldLayout.Label, fieldLayout, fieldLayout.Style, fieldLayout.Unit);
                        card.Fields.Add(field);
                        cardFields.Add(field);
                    }
                    foreach (MatrixRowLayout rowLayout in cardLayout.Rows)
                    {
                        // A matrix row makes two fields, one for X and one for Y. They share the
                        // row's label, style and unit and have no FieldLayout.
                        FieldViewModel x = Make(rowLayout.X, rowLayout.Label, null, rowLayout.Style, rowLayout.Unit);
                        FieldViewModel y = Make(rowLayout.Y, rowLayout.Label, null, rowLayout.Style, rowLayout.Unit);
                        var row = new MatrixRowViewModel(rowLayout, x, y);
                        // The period button goes through OpenSubWindow, which asks the user to
                        // save first.
                        row.PeriodCommand = new Command(_ => OpenSubWindow("period"));
                        card.Rows.Add(row);
                        cardFields.Add(x);
                        cardFields.Add(y);
                    }
                    foreach (FieldLayout derived in cardLayout.Derived)
                    {
                        // Derived fields are registered and counted in AllFields, but they are
                        // shown only through the card's DerivedValue strip. RefreshStrip fills
                        // that strip by position.
                        cardFields.Add(Make(derived.Key, derived.Label, derived, null, null));
                        card.Derived.Add(new DerivedValue(derived.Label));
                    }
                    // AllFields is what Refresh, RefreshReview and ApplySearch walk for each card.
                    card.AllFields = cardFields;

                    // Any card whose layout has an Action gets the storey-dimensions sub-window as
                    // its action.
                    if (cardLayout.Action != null)
                        card.ActionCommand = new Command(_ => OpenSubWindow("storeyDimensions"));

                    section.Cards.Add(card);
                }
                Sections.Add(section);
            }

            // The edition field belongs to no card. It still gets a FieldViewModel so SetEdition
            // can refresh it, and ApplySearch's last loop clears its search flags.
            Make("Eq2800RevisionNoCbx", mLayout.Edition.Label, null, null, null);

            // ---------- موارد دلخواه ----------
            foreach (UserRow row in mRecord.UserRows)
                UserRows.Add(new UserRowViewModel(this, row));

            // Dropped values are pushed onto their fields for the review list. The edition key is
            // skipped because EditionUnset reports it; any other dropped key must exist in mFields
            // or the indexer throws.
            foreach (var kv in mRecord.Dropped)
                if (kv.Key != "Eq2800RevisionNoCbx")
                    mFields[kv.Key].SetDropped(kv.Value);

            // The first section starts selected.
            if (Sections.Count > 0) Sections[0].IsSelected = true;

            // Refresh runs only after every field exists, because it looks up fields by key.
            Refresh();
            Changed(nameof(IsV4), nameof(IsV5), nameof(EditionUnset), nameof(EditionUnsetText),
                nameof(ImageText), nameof(ReportFiles), nameof(HasReportFiles));
            // Re-evaluates OK against the storey order of the data just loaded.
            mOk.Requery();
        }

        /// <summary>
        /// Creates the view model over the record's state for the key and registers it. A key that
        /// is already registered throws.
        /// </summary>
        private FieldViewModel Make(string key, string label, FieldLayout layout, string style, string unit)
        {
            var field = new FieldViewModel(this, mRecord[key], label, layout, style, unit);
            mFields.Add(key, field);
            return field;
        }

        /// <summary>
        /// Returns the first storey-order message, or null. Levels are compared by their index in
        /// the story list, and a larger index counts as lower, as the messages show. A level whose
        /// text is not in the list gets -1 and is not checked.
        /// </summary>
        public string StoreyOrderProblem()
        {
            var floors = mHost.Lists.Stories;
            int topIndex = Index(floors, "TopLevelCbx");
            int topEqIndex = Index(floors, "TopLevelForEQDistributionCbx");

            foreach (string k in new[] { "BaseLevelCbx", "YBaseLevelCbx" })
            {
                int i = Index(floors, k);
                // Example with stories [Roof, S2, S1, Base]: if Top is Roof (0) and the base is S2
                // (1), then 1 <= 0 is false, but when TopEq is also S2, 1 <= 1 is true, so the
                // base message is returned.
                if (i >= 0 && ((topIndex >= 0 && i <= topIndex) || (topEqIndex >= 0 && i <= topEqIndex)))
                    return "تراز پایه باید پایین\u200cتر از ترازهای انتخاب\u200cشده دیگر باشد.";
            }
            // Example: Top at Roof (0) and TopEq at S2 (1) gives 0 < 1, so the
            // earthquake-distribution level sits lower than the period level and is refused.
            if (topIndex >= 0 && topEqIndex >= 0 && topIndex < topEqIndex)
                return "بالاترین تراز توزیع نیروی زلزله نباید پایین\u200cتر از ترازهای دیگر باشد.";
            return null;
        }

        /// <summary>
        /// Called when print flags change. It updates only the print state and the preview and
        /// skips a full Refresh, because print flags affect neither counts nor review.
        /// </summary>
        internal void PrintChanged()
        {
            IsDirty = true;
            foreach (var card in Sections.SelectMany(s => s.Cards)) card.RefreshPrint();
            RefreshPreview();
        }

        // ============================ ارزیابی ============================

        private void Refresh()
        {
            // Compared with each card layout's Edition. A null Edition shows the card in both
            // editions.
            string edition = IsV5 ? "V5" : "V4";

            foreach (SectionViewModel section in Sections)
            {
                int filled = 0, total = 0, missing = 0;

                foreach (var card in section.Cards)
                {
                    // A card marked for the other edition is hidden, but it is still refreshed
                    // below so it is correct when the edition switches.
                    card.IsVisible = card.Layout.Edition == null || card.Layout.Edition == edition;

                    // A field is missing only when its card is visible, the layout lists its key
                    // in Need, and it is not filled. Hidden cards therefore never report missing
                    // inputs.
                    foreach (FieldViewModel f in card.AllFields)
                        f.IsMissing = card.IsVisible && card.Layout.Need.Contains(f.Key) && !f.IsFilled;
                    card.IsNeed = card.AllFields.Any(f => f.IsMissing);

                    foreach (MatrixRowViewModel row in card.Rows)
                    {
                        // IsV5 is passed on every refresh, so the lock on the scaling row follows
                        // the edition shown.
                        if (row.X.Key == ScalingKeyX) row.SetLocked(IsV5, ScalingLockText, ScalingLockNote, ScalingLockTip);
                        row.Refresh();
                    }
                    card.RefreshPrint();
                    // The derived strip and the storey stack are recomputed on each Refresh,
                    // because they depend on other fields' current text.
                    if (card.HasDerived) RefreshStrip(card);
                    if (card.IsStack) card.Storeys = BuildStoreys();

                    // Hidden cards have been refreshed above but do not add to the section's
                    // counts.
                    if (!card.IsVisible) continue;

                    // Locked rows are taken out of the counts like derived values, because the
                    // user cannot enter them.
                    var locked = card.Rows.Where(r => r.IsLocked).SelectMany(r => new[] { r.X.Key, r.Y.Key }).ToList();
                    // Derived values and locked rows are computed or fixed, not entered, so they
                    // are excluded from the filled/total/missing counts.
                    var pool = card.AllFields.Where(f => !card.Layout.Derived.Any(d => d.Key == f.Key) && !locked.Contains(f.Key)).ToList();
                    total += pool.Count;
                    filled += pool.Count(f => f.IsFilled);
                    missing += pool.Count(f => f.IsMissing);
                }

                // In the custom-rows section the card totals are replaced: total is the number of
                // rows and filled is the number with non-blank values. The missing count from the
                // cards is kept.
                if (section.IsUserRows)
                {
                    total = UserRows.Count;
                    filled = UserRows.Count(u => u.Value.Trim().Length > 0);
                }

                // The counts are set before RebuildRows so the section's rows use the new values.
                section.SetCounts(filled, total, missing);
                section.RebuildRows();
            }

            // This order matters: the review reads IsMissing values set above, the preview reads
            // the record, and the search reads visibility.
            RefreshReview();
            RefreshPreview();
            ApplySearch();
        }

        /// <summary>
        /// Fills the strip by position from ProjectInfoSchema.DesignKeys rather than by each
        /// derived layout's key. Only the first min(Derived.Count, keys.Length) entries are set.
        /// </summary>
        private void RefreshStrip(CardViewModel card)
        {
            string[] keys = ProjectInfoSchema.DesignKeys.ToArray();
            for (int i = 0; i < card.Derived.Count && i < keys.Length; i++)
            {
                string text = mFields[keys[i]].Text;
                // Empty text shows a dash. The third value, at index 2, gets an "SDC-" prefix, so
                // a text of "3" is shown as "SDC-3".
                card.Derived[i].Value = text.Length == 0 ? "—" : i == 2 ? "SDC-" + text : text;
            }

            string why;
            // InputsComplete reports the first missing input, and its reason is spliced into the
            // note.
            bool ready = InputsComplete(out why);
            bool hasValue = card.Derived.Any(d => d.HasValue);
            // Four notes, chosen by whether all inputs are complete and whether any derived value
            // exists. With complete inputs and no value, the note says soil type VI needs a
            // site-specific spectrum.
            card.StripNote = ready
                ? (hasValue
                    ? "از Ss، S1، نوع زمین و گروه اهمیت؛ همراه پروژه ذخیره می\u200cشود و پنجره\u200cهای دیگر از آن می\u200cخوانند."
                    : "زمین نوع VI طیف ویژه ساختگاه لازم دارد؛ این سه مقدار از جدول به دست نمی\u200cآیند.")
                : (hasValue
                    ? "مقدار ثبت\u200cشده قبلی؛ تا " + why + " این سه مقدار دوباره محاسبه نمی\u200cشوند."
                    : why + "؛ این سه مقدار پس از آن محاسبه می\u200cشوند.");
        }

        /// <summary>
        /// Checks inputs in order and stops at the first failure: Ss must parse and be positive, S1
        /// must parse (zero passes), the soil text must be non-blank, and the importance group must
        /// be non-zero.
        /// </summary>
        private bool InputsComplete(out string why)
        {
            why = "";
            double Ss;
            // The localized number parser is used so text typed with local digits still counts.
            if (!ClassicRules.TryParseLocalizedNumber(mFields["V5_Ss_Tbx"].Text, out Ss) || Ss <= 0) { why = "Ss تعیین نشده"; return false; }
            double S1;
            if (!ClassicRules.TryParseLocalizedNumber(mFields["V5_S1_Tbx"].Text, out S1)) { why = "S1 تعیین نشده"; return false; }
            if (mFields["V5_Soil_Cbx"].Text.Trim().Length == 0) { why = "نوع زمین تعیین نشده"; return false; }
            if (ClassicRules.ImportanceGroupOfItem(mFields["V5_Importance_Cbx"].Text) == 0) { why = "گروه اهمیت تعیین نشده"; return false; }
            return true;
        }

        /// <summary>
        /// Builds one entry per story, in list order, and marks the stories whose names equal the
        /// selected level fields' text. The last story is flagged.
        /// </summary>
        private IReadOnlyList<StoreyViewModel> BuildStoreys()
        {
            IReadOnlyList<string> floors = mHost.Lists.Stories;
            var result = new List<StoreyViewModel>();
            for (int i = 0; i < floors.Count; i++)
            {
                string floor = floors[i];
                var marks = new List<StoreyMark>();
                // One story can carry several marks, for example when it is both the
                // earthquake-distribution top and the period top.
                if (mFields["TopLevelForEQDistributionCbx"].Text == floor) marks.Add(new StoreyMark("توزیع زلزله", "eq"));
                if (mFields["TopLevelCbx"].Text == floor) marks.Add(new StoreyMark("تناوب تجربی", "period"));
                if (mFields["BaseLevelCbx"].Text == floor) marks.Add(new StoreyMark("پایه X", "base"));
                if (mFields["YBaseLevelCbx"].Text == floor) marks.Add(new StoreyMark("پایه Y", "base"));
                result.Add(new StoreyViewModel(floor, marks, i == floors.Count - 1));
            }
            return result;
        }

        // ============================ بازبینی ============================

        private void RefreshReview()
        {
            // The full list is built first and then swapped into Review, so bindings see a single
            // clear-and-refill.
            var items = new List<ReviewItem>();

            if (IsV5)
            {
                // Only in edition 5: the stored importance values of I_Cbx and V5_Importance_Cbx
                // are compared, and any non-empty mismatch text becomes a warning.
                string mismatch = ClassicRules.ImportanceMismatchText(
                    ClassicRules.ImportanceStoredValue("I_Cbx", mFields["I_Cbx"].Text),
                    ClassicRules.ImportanceStoredValue("V5_Importance_Cbx", mFields["V5_Importance_Cbx"].Text));
                if (mismatch.Length > 0) items.Add(new ReviewItem("warn", "دو گروه اهمیت متفاوت", mismatch, "V5_Importance_Cbx"));
            }

            // Each field holding a dropped value produces an error, because that value is not
            // among the options and a save clears it.
            foreach (FieldViewModel f in mFields.Values.Where(f => f.HasDropped))
                items.Add(new ReviewItem("err", "مقداری که با ذخیره پاک می\u200cشود",
                    "«" + f.DroppedValue + "» برای «" + mLayout.LabelOf(f.Key) + "» در فهرست نیست و با ذخیره پاک می\u200cشود. یکی از گزینه\u200cها را انتخاب کنید.", f.Key));

            // Missing inputs are reported only for visible cards, and each message names the
            // edition that needs them.
            foreach (CardViewModel card in Sections.SelectMany(s => s.Cards).Where(c => c.IsVisible))
                foreach (FieldViewModel f in card.AllFields.Where(f => f.IsMissing))
                    items.Add(new ReviewItem("warn", "ورودی لرزه\u200cای تعیین نشده",
                        "«" + mLayout.LabelOf(f.Key) + "» تعیین نشده است؛ محاسبات لرزه\u200cای ویرایش " + (IsV5 ? "5" : "4") + " به آن نیاز دارند.", f.Key));

            IReadOnlyList<string> floors = mHost.Lists.Stories;
            // Applies the same ordering rules as StoreyOrderProblem. Here each base key that
            // breaks them gets its own item with that key as the jump target.
            int topIndex = Index(floors, "TopLevelCbx");
            int topEqIndex = Index(floors, "TopLevelForEQDistributionCbx");
            foreach (string k in new[] { "BaseLevelCbx", "YBaseLevelCbx" })
            {
                int i = Index(floors, k);
                if (i >= 0 && ((topIndex >= 0 && i <= topIndex) || (topEqIndex >= 0 && i <= topEqIndex)))
                {
                    items.Add(new ReviewItem("err", "ترتیب ترازها", "«" + mLayout.LabelOf(k) + "» باید پایین\u200cتر از ترازهای بالایی انتخاب\u200cشده باشد.", k));
                }
            }
            if (topIndex >= 0 && topEqIndex >= 0 && topIndex < topEqIndex)
            {
                items.Add(new ReviewItem("err", "ترتیب ترازها", "بالاترین تراز برای توزیع نیروی زلزله نباید پایین\u200cتر از بالاترین تراز دوره تناوب تجربی باشد.", "TopLevelForEQDistributionCbx"));
            }

            // An error is shown only when there are at most two stories, the record's number is
            // non-zero, and the field text is not empty. The message says a save sets the count to
            // zero and a second save is needed.
            if (mHost.Lists.Stories.Count <= 2
                && mRecord["KharposhteNoNumericUpDown"].NumberValue != 0m
                && mFields["KharposhteNoNumericUpDown"].Text.Length > 0)
            {
                items.Add(new ReviewItem("err", "تعداد خرپشته", "مدل تنها یک سقف سازه\u200cای دارد؛ با «ذخیره» تعداد خرپشته صفر می\u200cشود و باید یک بار دیگر «ذخیره» را بزنید.", "KharposhteNoNumericUpDown"));
            }

            foreach (string k in new[] { "AnalyticalTxTbx", "AnalyticalTyTbx" })
            {
                // Val reads the leading number and gives 0 for text that does not start with one.
                // So only text beginning with a negative number, such as "-0.5", is flagged.
                if (Microsoft.VisualBasic.Conversion.Val(mFields[k].Text) < 0)
                    items.Add(new ReviewItem("err", "دوره تناوب منفی", "دوره تناوب تحلیلی منفی ذخیره نمی\u200cشود.", k));
            }

            // The edition notice has level "info" and a null key, so it does not count in
            // ReviewCount and has no jump target.
            if (mEditionUnset)
            {
                items.Add(new ReviewItem("info", "ویرایش استاندارد",
                    mEditionUnrecognised.Length > 0
                        ? "ویرایش ثبت\u200cشده «" + mEditionUnrecognised + "» شناخته نشد؛ ویرایش 5 فرض شد و با ذخیره ثبت می\u200cشود."
                        : "ویرایش این پروژه ثبت نشده بود؛ ویرایش 5 فرض شد و با ذخیره ثبت می\u200cشود.", null));
            }

            // Review is refilled in place, and the dependent counts are then raised explicitly
            // because they are computed properties.
            Review.Clear();
            foreach (ReviewItem r in items) Review.Add(r);
            Changed(nameof(ReviewCount), nameof(HasReviewCount), nameof(ReviewIsEmpty));
            PaneDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Position of the field's text in the story list, matched by exact string equality.
        /// Returns the first match, or -1 for blank or unlisted text.
        /// </summary>
        private int Index(IReadOnlyList<string> stories, string key)
        {
            string v = mFields[key].Text;
            for (int i = 0; i < stories.Count; i++) if (stories[i] == v) return i;
            return -1;
        }

        // ============================ پیش\u200cنمای دفترچه ============================

        private void RefreshPreview()
        {
            // Builds a separate KMData whose object list is a new list seeded from the store's
            // objects. The current record is saved into that holder rather than into the store, so
            // the preview shows unsaved edits.
            var holder = new KMDataBase.KMData
            {
                ListOfObjects = new List<KMDataBase.KMData.MyObj>(mHost.Store.ListOfObjects ?? new List<KMDataBase.KMData.MyObj>())
            };
            mRecord.SaveInto(holder, null, null);

            // Only keys this window has fields for are allowed onto the preview page.
            BookletPage page = BookletPage.From(holder, mHost.Store.ImagePath, k => mFields.ContainsKey(k));
            Preview.Clear();
            foreach (BookletRow r in page.Rows)
                Preview.Add(new PreviewRow(r.Label, r.Value, r.Key));
            PreviewTitle = page.Title;
            PreviewClient = page.Client;
            PreviewConsultant = page.Consultant;
            PreviewImagePath = page.ImagePath;
            Changed(nameof(PrintedCount), nameof(PrintedText), nameof(PreviewIsEmpty));
            PaneDataChanged?.Invoke(this, EventArgs.Empty);
        }

        // ============================ جستجو ============================

        public bool IsSearchOpen
        {
            get { return mSearchOpen; }
            set { Set(ref mSearchOpen, value); }
        }

        public int SelectedHit
        {
            get { return mSelectedHit; }
            set { Set(ref mSelectedHit, value); }
        }

        public bool SearchFoundNothing { get { return mSearch.Trim().Length > 0 && SearchHits.Count == 0; } }

        public string SearchSummary
        {
            get
            {
                return SearchHits.Count == 0
                    ? "موردی یافت نشد"
                    : SearchHits.Count + " مورد یافت شد؛ با ↑ ↓ و Enter به آن بروید";
            }
        }

        /// <summary>
        /// Normalises text for matching. Arabic yeh and alef maksura become Persian yeh, Arabic kaf
        /// becomes Persian kaf, zero-width non-joiner, tatweel and no-break space become spaces,
        /// and Persian and Arabic-Indic digits become ASCII.
        /// </summary>
        public static string Fold(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var folded = new char[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Each character is replaced one for one, so the folded text has the same length
                // and an index found in a folded label also marks the highlight in the original
                // label.
                if (c == '\u064A' || c == '\u0649') c = 'ی';
                else if (c == '\u0643') c = 'ک';
                else if (c == '\u200C' || c == '\u0640' || c == '\u00A0') c = ' ';
                else if (c >= '\u06F0' && c <= '\u06F9') c = (char)('0' + (c - '\u06F0'));
                else if (c >= '\u0660' && c <= '\u0669') c = (char)('0' + (c - '\u0660'));
                // Example: "۱۲" folds to "12". Null or empty input gives "".
                folded[i] = char.ToLowerInvariant(c);
            }
            return new string(folded);
        }

        /// <summary>
        /// True only while ListAllFields runs, so every visible field becomes a hit even with an
        /// empty search.
        /// </summary>
        private bool mListAll;

        /// <summary>
        /// همهٔ جای\u200cدادهای پنجره (در بر گرفتهٔ مقدار پرشده، افزون بر عنوان) را نمونه می\u200cدهد.
        /// </summary>
        public void ListAllFields()
        {
            // The flag is set, used and cleared around one ApplySearch call. ApplySearch reads it
            // both for adding hits and for opening the popup.
            mListAll = true;
            ApplySearch(true);
            mListAll = false;
        }

        private void ApplySearch(bool fromTyping = false)
        {
            // Both sides are folded, so the ordinal IndexOf matches across the character variants
            // Fold merges.
            string search = Fold(mSearch.Trim());
            bool any = search.Length > 0;

            SearchHits.Clear();

            foreach (SectionViewModel section in Sections)
            {
                int sectionHits = 0;
                foreach (CardViewModel card in section.Cards)
                    foreach (FieldViewModel field in card.AllFields)
                    {
                        // Derived fields are never hits. They are dimmed while a search is active.
                        if (card.Layout.Derived.Any(d => d.Key == field.Key))
                        {
                            field.IsDimmed = any;
                            field.IsSearchHit = false;
                            continue;
                        }

                        // "at" is where the search starts in the folded label, used as the
                        // highlight start. A match found only in the value leaves it at -1 with
                        // length 0.
                        int at = any ? Fold(field.Label).IndexOf(search, StringComparison.Ordinal) : -1;
                        // Fields on hidden cards never match, so a search cannot lead into the
                        // other edition's cards.
                        bool match = any && (at >= 0 || Fold(field.Text).IndexOf(search, StringComparison.Ordinal) >= 0) && card.IsVisible;
                        field.IsDimmed = any && !match;
                        field.IsSearchHit = match;
                        // Each match counts toward the section's badge. Under ListAllFields,
                        // non-matching visible fields are also added but without a highlight or a
                        // section count.
                        if (match)
                        {
                            sectionHits++;
                            SearchHits.Add(new SearchHit(field.Key, section.Id, section.Title, field.Label,
                                at, at >= 0 ? search.Length : 0, field.IsCheck ? field.CheckText : field.Text));
                        }
                        else if (mListAll && card.IsVisible)
                            SearchHits.Add(new SearchHit(field.Key, section.Id, section.Title, field.Label,
                                -1, 0, field.IsCheck ? field.CheckText : field.Text));
                    }

                // Custom rows match on label or value. Their hits carry a null key, so OpenHit
                // navigates to the section instead of a field.
                if (section.IsUserRows)
                {
                    foreach (UserRowViewModel row in UserRows)
                    {
                        string label = row.Label ?? "";
                        int at = any ? Fold(label).IndexOf(search, StringComparison.Ordinal) : -1;
                        // A null Value falls to the ?? "" below only when the hit is stored.
                        // Matching uses Fold, which maps null to "".
                        bool match = any && (at >= 0 || Fold(row.Value).IndexOf(search, StringComparison.Ordinal) >= 0);
                        if (match)
                        {
                            sectionHits++;
                            SearchHits.Add(new SearchHit(null, section.Id, section.Title, label,
                                at, at >= 0 ? search.Length : 0, row.Value ?? ""));
                        }
                    }
                }

                section.SetSearch(any, sectionHits);
            }

            // Resets fields that sit in no card, such as the edition field, so no search state is
            // left on them.
            foreach (FieldViewModel f in mFields.Values.Where(f => !Sections.Any(s => s.Cards.Any(c => c.AllFields.Contains(f)))))
            {
                f.IsDimmed = false; f.IsSearchHit = false;
            }

            // The first hit is preselected so Enter opens it without arrow keys.
            SelectedHit = SearchHits.Count > 0 ? 0 : -1;
            // The popup opens only while typing or listing. A Refresh after an edit can only close
            // it, and does so only when the search is empty. The expression reads as any ||
            // (mListAll && SearchHits.Count > 0).
            if (fromTyping || mListAll) IsSearchOpen = any || mListAll && SearchHits.Count > 0;
            else if (!any) IsSearchOpen = false;
            Changed(nameof(SearchFoundNothing), nameof(SearchSummary));
        }

        /// <summary>
        /// Resolves the hit to open: the argument first, then the selected hit, then the first hit.
        /// With no hits it does nothing.
        /// </summary>
        public void OpenHit(SearchHit hit)
        {
            if (hit == null && SelectedHit >= 0 && SelectedHit < SearchHits.Count) hit = SearchHits[SelectedHit];
            if (hit == null) hit = SearchHits.FirstOrDefault();
            if (hit == null) return;

            IsSearchOpen = false;
            SectionViewModel section = Sections.FirstOrDefault(s => s.Id == hit.SectionId);
            if (section != null) { foreach (SectionViewModel s in Sections) s.IsSelected = (s == section); }
            // Field hits ask the view to jump to the key; custom-row hits, whose key is null, ask
            // it to show the section.
            if (hit.Key != null) Jump(hit.Key); else if (section != null) SectionRequested?.Invoke(this, section.Id);
        }

        public void ReopenSearch() { ApplySearch(fromTyping: true); }

        /// <summary>
        /// Only acts while the popup is open. The result is clamped, so with 3 hits, selection 2
        /// and by = +1 it stays at 2.
        /// </summary>
        public void MoveHit(int by)
        {
            if (!IsSearchOpen || SearchHits.Count == 0) return;
            SelectedHit = Math.Max(0, Math.Min(SearchHits.Count - 1, SelectedHit + by));
        }

        /// <summary>
        /// First press closes the popup; a second press clears the search text, which then
        /// reapplies the search.
        /// </summary>
        public void EscapeSearch()
        {
            if (IsSearchOpen) { IsSearchOpen = false; return; }
            SearchText = "";
        }

        // ============================ رفتارها ============================

        private void SetEdition(bool v5)
        {
            // Choosing the edition already shown does nothing unless the edition is unset. In that
            // case even the same choice is recorded.
            if (IsV5 == v5 && !mEditionUnset) return;
            // SwitchEdition reports whether it changed the stored factor, and only then is the
            // notice about 1.3 and 1.2 shown.
            bool changed = mRecord.SwitchEdition(v5);
            mEditionUnset = false;
            // The factor fields and the edition field re-read the record, because SwitchEdition
            // changed it directly.
            foreach (string k in ProjectInfoSchema.RhoKeys) mFields[k].Refresh();
            mFields["Eq2800RevisionNoCbx"].Refresh();
            if (changed) mHost.Notify("ضریب نامعینی", "ضریب نامعینی 1.3 فقط در ویرایش 5، برای گروه طراحی لرزه\u200cای 3، است؛ برای ویرایش 4 به 1.2 تغییر کرد و با برگشت به ویرایش 5 دوباره 1.3 می\u200cشود.", true);
            Changed(nameof(IsV4), nameof(IsV5), nameof(EditionUnset), nameof(EditionUnsetText));
            // A null field marks the window dirty and refreshes without running any per-key side
            // effect.
            FieldChanged(null);
        }

        /// <summary>
        /// Set only around the assignment in ReadFromEtabs, so that the structure-type warning in
        /// FieldChanged is skipped for values read from the model.
        /// </summary>
        private bool mSilent;          // خواندن از مدل رفتاری مثل تایپ کاربر نمی\u200cخواهد

        /// <summary>
        /// Entry point for every user edit. Per-key work runs first, and the closing Refresh then
        /// re-evaluates everything.
        /// </summary>
        internal void FieldChanged(FieldViewModel f)
        {
            IsDirty = true;
            Status = null;
            // A change to Ss, S1, soil or importance recomputes the design rows in the record, and
            // the design fields re-read them before Refresh fills the strip.
            if (f != null && (f.Key == "V5_Ss_Tbx" || f.Key == "V5_S1_Tbx" || f.Key == "V5_Soil_Cbx" || f.Key == "V5_Importance_Cbx"))
            {
                mRecord.RecomputeDesignRows();
                foreach (string k in ProjectInfoSchema.DesignKeys) mFields[k].Refresh();
            }
            // A change to a storey level shows any ordering problem at once and re-evaluates OK.
            if (f != null && StoreyKeys.Contains(f.Key))
            {
                string problem = StoreyOrderProblem();
                if (problem != null) mHost.Notify("اطلاعات پروژه", problem, true);
                mOk.Requery();
            }
            // The host's warning is shown only for non-empty text set by the user.
            if (f != null && f.Key == "StrTypeCbx" && !mSilent && f.Text.Length > 0)
            {
                string w = mHost.StructureTypeWarning(f.Text);
                if (w != null) mHost.Notify("اطلاعات پروژه", w, false);
            }
            // Always runs last, so counts, review, preview and search reflect the edit and its
            // side effects.
            Refresh();
        }

        private static readonly string[] StoreyKeys = new[] { "BaseLevelCbx", "YBaseLevelCbx", "TopLevelCbx", "TopLevelForEQDistributionCbx" };

        internal void ReadFromEtabs(FieldViewModel f)
        {
            // The host returns null when nothing could be read, and the note then explains why. A
            // non-empty note is shown as an error on failure and as information on success.
            string value = mHost.ReadFromEtabs(f.Key, mRecord, out string note);
            if (value == null)
            {
                if (note.Length > 0) mHost.Notify("خواندن از ایتبس", note, true);
                return;
            }
            // The try/finally guarantees mSilent is cleared even if the assignment throws.
            mSilent = true;
            try { f.Text = value; }
            finally { mSilent = false; }
            if (note.Length > 0) mHost.Notify("خواندن از ایتبس", note, false);
        }

        /// <summary>
        /// Opening the period window first asks the user and saves, and it stops if either is
        /// refused. A returned value for "v4A" goes into A_Cbx, and a changed store triggers a
        /// reload.
        /// </summary>
        public void OpenSubWindow(string which)
        {
            if (which == "period")
            {
                if (!mHost.Confirm("اطلاعات پروژه", "برای خواندن دوره تناوب تحلیلی، اطلاعات پروژه باید ذخیره شود. ذخیره شود؟")) return;
                if (!Save(false)) return;
            }
            SubWindowResult result = mHost.OpenSubWindow(which, out string value);
            if (result == SubWindowResult.Value && value != null && which == "v4A") mFields["A_Cbx"].Text = value;
            if (result == SubWindowResult.StoreChanged)
            {
                // The dirty flag is kept across the reload, because Load itself does not decide
                // whether the window has unsaved edits.
                bool dirty = IsDirty;
                Load();
                IsDirty = dirty;
            }
        }

        /// <summary>
        /// Values are written with the invariant culture and at most three decimals. For example
        /// 0.35 gives "0.35" and 1.23456 gives "1.235". The field setters then run the usual edit
        /// path.
        /// </summary>
        public void ApplyMapPick(double ss, double s1)
        {
            mFields["V5_Ss_Tbx"].Text = ss.ToString("0.###", CultureInfo.InvariantCulture);
            mFields["V5_S1_Tbx"].Text = s1.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new row starts empty and printed. It is added to the record and to the view list so
        /// both stay in the same order.
        /// </summary>
        private void AddUserRow()
        {
            var row = new UserRow { Label = "", Value = "", Print = true };
            mRecord.UserRows.Add(row);
            UserRows.Add(new UserRowViewModel(this, row));
            FieldChanged(null);
        }

        /// <summary>
        /// Removes the row from the record and from the view list, then refreshes through
        /// FieldChanged.
        /// </summary>
        internal void RemoveUserRow(UserRowViewModel row)
        {
            mRecord.UserRows.Remove(row.Row);
            UserRows.Remove(row);
            FieldChanged(null);
        }

        private void ShowUserRows()
        {
            SectionViewModel section = Sections.FirstOrDefault(s => s.IsUserRows);
            if (section != null) SelectSection(section);
        }

        /// <summary>
        /// Rebuilds the view rows from the record after the record's rows were reloaded from the
        /// store.
        /// </summary>
        private void RebuildUserRows()
        {
            UserRows.Clear();
            foreach (UserRow r in mRecord.UserRows) UserRows.Add(new UserRowViewModel(this, r));
        }

        /// <summary>
        /// Reloads with the given record, or from the store when null. It then sets the dirty flag
        /// the caller wants and clears the status.
        /// </summary>
        private void Reload(ProjectInfoRecord record, bool dirty)
        {
            Load(record);
            IsDirty = dirty;
            Status = null;
        }

        /// <summary>
        /// Needs the user's confirmation and a successful host reload. The form is then rebuilt
        /// clean, because it now matches the model.
        /// </summary>
        public void ReloadFromModel()
        {
            if (!mHost.Confirm("فراخوانی مجدد کل اطلاعات پروژه", "آیا مایل به فراخوانی کامل اطلاعات پروژه از فایل جاری هستید؟\nاطلاعات در این فرم جایگزین خواهند شد."))
                return;
            if (!mHost.ReloadFromModel())
            {
                mHost.Notify("اطلاعات پروژه", "اطلاعات پروژه خوانده نشد.", true);
                return;
            }
            Reload(null, false);
        }

        public void ImportFromFile(ImportScope scope)
        {
            if (!mHost.ImportFromFile(scope)) return;
            // A full import rebuilds from the store. A plugin-field import layers the store's
            // plugin values over the current record. A custom-row import touches only the rows.
            // All three leave the window dirty until saved.
            if (scope == ImportScope.All) Reload(null, true);
            else if (scope == ImportScope.PluginFields) Reload(ProjectInfoRecord.LoadPluginOver(mHost.Store, mHost.Lists, new DesignSpectrumFunction(mHost.DesignSpectrum), mRecord), true);
            else { mRecord.ReloadUserRows(mHost.Store); RebuildUserRows(); FieldChanged(null); }
            mHost.Notify("اطلاعات پروژه", "اطلاعات خوانده شد. برای ثبت آن در مدل، «ذخیره» را بزنید.", false);
        }

        /// <summary>
        /// Export is refused with the record's message when PeriodRefusal returns one.
        /// </summary>
        public void Export()
        {
            string refusal = mRecord.PeriodRefusal();
            if (refusal != null) { mHost.Notify("ذخیره نشد", refusal, true); return; }
            mHost.ExportToFile(mRecord);
        }

        /// <summary>
        /// Clears the store directly and reloads the form dirty. The confirmation text says the
        /// data leaves the model only after saving here and saving the model.
        /// </summary>
        public void DeleteAll()
        {
            if (!mHost.Confirm("اطلاعات پروژه", "کل اطلاعات پروژه حذف شود؟ همه مقادیر، موارد دلخواه، تصویر جلد و فهرست گزارش\u200cهای دفترچه پاک می\u200cشوند.\n\nبا «ذخیره» در این پنجره و ذخیره مدل در ایتبس، این اطلاعات از مدل پاک می\u200cشود."))
                return;

            KMData data = mHost.Store;
            // ImagePath is set to "" only when it is not null.
            if (data.ImagePath != null) data.ImagePath = "";
            data.ListOfObjects?.Clear();
            data.ListOfUserObjects?.Clear();
            data.ListOfReportFiles?.Clear();
            Reload(null, true);
        }

        /// <summary>
        /// Clears the plugin objects and story-dimension lists, rebuilds the record from the
        /// emptied store, and keeps the custom rows from the record in memory.
        /// </summary>
        public void DeletePluginValues()
        {
            if (!mHost.Confirm("اطلاعات پروژه", "مقادیر اطلاعات مورد استفاده کارامحاسب حذف شود؟ موارد دلخواه دفترچه می\u200cماند.\n\nبا «ذخیره» در این پنجره و ذخیره مدل در ایتبس، این اطلاعات از مدل پاک می\u200cشود."))
                return;
            KMData data = mHost.Store;
            data.ListOfObjects?.Clear();
            data.ListOfUserStoryDimentionsBO = new List<Dalnoro.BO.StoryDimentionsBO>();
            data.ListOfLastSavedStoryDimentionsBO = new List<Dalnoro.BO.StoryDimentionsBO>();
            var reset = ProjectInfoRecord.Load(data, mHost.Lists, new DesignSpectrumFunction(mHost.DesignSpectrum));
            reset.UserRows.Clear();
            // The in-memory custom rows are copied so they survive the reset even when unsaved.
            reset.UserRows.AddRange(mRecord.UserRows);
            Reload(reset, true);
            // Sections[0] requires at least one section in the layout.
            SelectSection(Sections[0]);
        }

        /// <summary>
        /// Blanks the values and print flags of the stored custom objects but keeps their titles,
        /// then reloads the rows from the store.
        /// </summary>
        public void DeleteUserValues()
        {
            if (!mHost.Confirm("اطلاعات پروژه", "مقادیر موارد دلخواه دفترچه حذف شود؟ عنوان\u200cها می\u200cمانند.\n\nبا «ذخیره» در این پنجره و ذخیره مدل در ایتبس، این اطلاعات از مدل پاک می\u200cشود."))
                return;
            foreach (KMData.MyObj o in mHost.Store.ListOfUserObjects ?? new List<KMData.MyObj>())
            {
                if (o == null) continue;
                o.value = "";
                o.IsOnPrint = false;
                o.ListValue = null;
                o.valueIsListofString = false;
            }
            mRecord.ReloadUserRows(mHost.Store);
            RebuildUserRows();
            FieldChanged(null);
            ShowUserRows();
        }

        /// <summary>
        /// Removes every custom object from the store, reloads the now-empty rows and shows their
        /// section.
        /// </summary>
        public void DeleteUserRows()
        {
            if (!mHost.Confirm("اطلاعات پروژه", "موارد دلخواه دفترچه (عنوان و مقدار) حذف شود؟\n\nبا «ذخیره» در این پنجره و ذخیره مدل در ایتبس، این اطلاعات از مدل پاک می\u200cشود."))
                return;
            mHost.Store.ListOfUserObjects?.Clear();
            mRecord.ReloadUserRows(mHost.Store);
            RebuildUserRows();
            FieldChanged(null);
            ShowUserRows();
        }

        /// <summary>
        /// Sets the print flag on every plugin field of the record, then refreshes each field view
        /// so the checkboxes match.
        /// </summary>
        public void SetPluginPrint(bool print)
        {
            foreach (FieldState f in mRecord.Fields) f.Print = print;
            foreach (FieldViewModel f in mFields.Values) f.Refresh();
            PrintChanged();
        }

        /// <summary>
        /// Sets the print flag on every custom row view model.
        /// </summary>
        public void SetUserPrint(bool print)
        {
            foreach (UserRowViewModel u in UserRows) u.Print = print;
            PrintChanged();
        }

        /// <summary>
        /// Only when the host reports that an image was picked are the image text and the preview
        /// updated.
        /// </summary>
        public void PickImage()
        {
            if (!mHost.PickImage()) return;
            Changed(nameof(ImageText));
            RefreshPreview();
        }

        /// <summary>
        /// دفترچه با داده\u200cهای مدل ذخیره شده ساخته می\u200cشود نه آنچه در پنجره باز مانده.
        /// </summary>
        public void Booklet()
        {
            // Needs Word and a successful save. The booklet is built from the saved store, so the
            // count below reads the store and not the form.
            if (!mHost.WordInstalled()) return;
            if (!Save(false)) return;

            KMData store = mHost.Store;
            // Counts every printed object, plugin and custom, skipping null entries. When none is
            // printed, the user is told and nothing opens.
            int printedCount = (store.ListOfObjects ?? new List<KMData.MyObj>()).Count(o => (object)o != null && o.IsOnPrint)
                  + (store.ListOfUserObjects ?? new List<KMData.MyObj>()).Count(o => (object)o != null && o.IsOnPrint);

            if (printedCount == 0)
            {
                mHost.Notify("دفترچه محاسبات", "هیچ موردی برای چاپ در دفترچه علامت نخورده است.", true);
                return;
            }

            // When the host reports that the report options changed, the report file list is
            // re-read.
            if (mHost.ShowReportOptions())
                Changed(nameof(ReportFiles), nameof(HasReportFiles));
        }

        /// <summary>
        /// An empty or null key is ignored.
        /// </summary>
        private void Jump(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            JumpRequested?.Invoke(this, key);
        }

        private void SelectSection(SectionViewModel sec)
        {
            foreach (SectionViewModel s in Sections) s.IsSelected = (s == sec);
            SectionRequested?.Invoke(this, sec.Id);
        }

        /// <summary>
        /// لنگر راهبری
        /// </summary>
        public void SectionInView(string id)
        {
            // Syncs selection with the section scrolled into view. Unlike SelectSection, it raises
            // no SectionRequested, so the view is not asked to scroll again.
            foreach (SectionViewModel s in Sections) s.IsSelected = (s.Id == id);
        }

        /// <summary>
        /// Returns true only when the host saved. On success it clears the dirty and unset flags
        /// and stamps the status with the hour and minute; a refused or failed save leaves the
        /// window open.
        /// </summary>
        public bool Save(bool close)
        {
            // On refusal, the floor-count field re-reads the record and the whole view is
            // refreshed, so any value the refusal check changed shows up.
            string refusal = mRecord.SaveRefusal();
            if (refusal != null)
            {
                mFields["KharposhteNoNumericUpDown"].Refresh();
                mHost.Notify("ذخیره نشد", refusal, true);
                Refresh();
                return false;
            }

            // IsBusy stays true during the host save and is cleared in finally, even when the save
            // fails or throws.
            IsBusy = true;
            try
            {
                if (!mHost.Save(mRecord))
                {
                    Status = "ذخیره نشد";
                    return false;
                }
                IsDirty = false;
                mEditionUnset = false;
                Status = "ذخیره شد " + DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture);
                Changed(nameof(EditionUnset));
                // Only the review is rebuilt, which removes the edition notice now that the
                // edition is stored.
                RefreshReview();
                if (close) CloseRequested?.Invoke(this, true);
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns false when the user chooses to stay. Choosing save returns the result of
        /// Save(true), which raises CloseRequested with true on success; otherwise the window
        /// closes with false.
        /// </summary>
        public bool Cancel()
        {
            if (IsDirty)
            {
                SaveChoice choice = mHost.AskSaveChanges();
                if (choice == SaveChoice.Stay) return false;
                if (choice == SaveChoice.Save) return Save(true);
            }
            CloseRequested?.Invoke(this, false);
            return true;
        }

        /// <summary>
        /// Like Cancel, but a chosen save does not close the window. The classic window is
        /// requested only when nothing was kept back and any save succeeded.
        /// </summary>
        private void Classic()
        {
            if (IsDirty)
            {
                SaveChoice choice = mHost.AskSaveChanges();
                if (choice == SaveChoice.Stay) return;
                if (choice == SaveChoice.Save && !Save(false)) return;
            }
            ClassicRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Exposes the current record, which Load replaces.
        /// </summary>
        public ProjectInfoRecord Record { get { return mRecord; } }
    }
}
