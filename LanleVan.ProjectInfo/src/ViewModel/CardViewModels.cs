/*
 * View models behind the project-info window's cards. FieldViewModel wraps a FieldState and routes
 * each edit by the field's kind: a fixed list selects by index, a numeric box goes through
 * ClassicRules.NumericBoxText, and anything else stores the raw text. Each edit then reports to
 * the owning ProjectInfoViewModel through FieldChanged or PrintChanged. Cards hold fields, matrix
 * rows that pair two fields, and derived values. SectionViewModel packs the visible cards into
 * CardRows, two narrow cards per row and a wide card alone. Observable supplies change
 * notification, Command wraps delegates as ICommand, and the remaining classes are small carriers
 * the owner fills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LanleVan.ProjectInfo.Model;
using LanleVan.ProjectInfo.Layout;
using LanleVan.ProjectInfo.Schema;

namespace LanleVan.ProjectInfo.ViewModel
{
    /// <summary>
    /// One entry of the lateral-systems list, split at its first colon into a family and a name.
    /// </summary>
    public sealed class SystemItem
    {
        internal SystemItem(string value)
        {
            Value = value;
            // The split count of 2 keeps later colons in the name: "A:B:C" gives Family "A" and
            // Name "B:C". A value with no colon gets an empty Family and the whole value as Name.
            // Non-breaking spaces become ordinary spaces before trimming.
            var parts = value.Split(new[] { ':' }, 2);
            Family = parts.Length > 1 ? parts[0].Replace('\u00A0', ' ').Trim() : "";
            Name = (parts.Length > 1 ? parts[1] : parts[0]).Replace('\u00A0', ' ').Trim();
        }
        public string Value { get; }
        /// The family before the colon ("سازه بتنی ویژه"), straight from the loaded list.
        public string Family { get; }
        public string Name { get; }
        /// <summary>
        /// A list that shows the item displays its Name, not the full stored Value.
        /// </summary>
        public override string ToString() => Name;
    }

    /// One labelled editor bound to the model.
    public sealed class FieldViewModel : Observable
    {
        private readonly ProjectInfoViewModel mOwner;
        private readonly FieldState mState;
        /// <summary>
        /// Captured once at construction so that Reset can return to what the field held when the
        /// window loaded, whatever edits followed.
        /// </summary>
        private readonly string mLoadedText;
        private readonly bool mLoadedChecked;
        private bool mMissing;
        private bool mDimmed;
        /// <summary>
        /// A value a fixed menu dropped, set by the owner through SetDropped; any text edit clears
        /// it.
        /// </summary>
        private string mDropped;
        private bool mSearchHit;

        internal FieldViewModel(ProjectInfoViewModel owner, FieldState state, string label, FieldLayout layout, string style, string unit)
        {
            mOwner = owner;
            mState = state;
            Label = label;
            Layout = layout;
            Style = style;
            Unit = unit;
            mLoadedText = state.Text;
            mLoadedChecked = state.Checked;
            // Only fields whose source is LateralSystems get SystemItems. On any other field it
            // stays null, so SelectedSystem is null, SystemFamily is empty and SystemName shows
            // the placeholder.
            if (Spec.Source == ListSource.LateralSystems)
                SystemItems = state.Items.Select(i => new SystemItem(i)).ToList();
            ResetCommand = new Command(_ => Reset());
            TogglePrintCommand = new Command(_ => Print = !Print);
            ReadEtabsCommand = new Command(_ => mOwner.ReadFromEtabs(this));
            // Switches the owner's SelectedTab to index 2.
            OpenMapCommand = new Command(_ => mOwner.SelectedTab = 2);
            // Every field's picker opens the "v4A" sub-window, whatever the field is.
            PickerCommand = new Command(_ => mOwner.OpenSubWindow("v4A"));
        }

        public FieldSpec Spec => mState.Spec;
        public string Key => Spec.Key;
        public string Label { get; }
        public FieldLayout Layout { get; }
        public string Style { get; }
        public string Unit { get; }
        public bool HasUnit => !string.IsNullOrEmpty(Unit);
        public bool IsCheck => Spec.Kind == FieldKind.Check;
        public bool IsChoices => Spec.Kind == FieldKind.FixedList && (Style == "choices" || Style == "segments");
        public bool IsSystemList => Spec.Source == ListSource.LateralSystems;
        public bool IsFixedList => Spec.Kind == FieldKind.FixedList && !IsChoices && !IsSystemList;
        public bool IsEditableList => Spec.Kind == FieldKind.EditableList;
        public bool IsTextInput => Spec.Kind == FieldKind.Text || Spec.Kind == FieldKind.Numeric;
        public bool IsMultiline => Layout?.Multiline ?? false;
        public bool IsReadOnly => Spec.ReadOnly;
        /// <summary>
        /// Right-to-left is the default. Numeric fields, layouts marked Ltr, fields with a unit,
        /// the two V5 Ss/S1 boxes and keys starting with "Analytical" are laid out left-to-right.
        /// </summary>
        public bool IsLtrInput => Spec.Kind == FieldKind.Numeric || (Layout?.Ltr ?? false)
            || HasUnit || Key == "V5_Ss_Tbx" || Key == "V5_S1_Tbx" || Key.StartsWith("Analytical", StringComparison.Ordinal);
        public string EtabsHint => Layout?.Etabs;
        public bool HasEtabs => !string.IsNullOrEmpty(EtabsHint);
        public bool HasMap => Layout?.Map ?? false;
        public string PickerText => Layout?.Picker;
        public bool HasPicker => !string.IsNullOrEmpty(PickerText);
        /// <summary>
        /// Returns a snapshot array, so binding to it does not track later changes to the state's
        /// list; Refresh raises "Items" for that.
        /// </summary>
        public IReadOnlyList<string> Items => mState.Items.ToArray();
        /// Non-null on the system select - the family-grouped picker's data.
        public IReadOnlyList<SystemItem> SystemItems { get; }
        /// Single binding point for the value cell.
        public string Text
        {
            get => mState.Text;
            set
            {
                // Null is treated as empty. Re-entering the current text returns before any
                // notification or FieldChanged call.
                var typed = value ?? "";
                if (typed == mState.Text) return;
                switch (Spec.Kind)
                {
                    // Fixed menu: select the typed entry.
                    case FieldKind.FixedList: mState.Select(mState.Items.IndexOf(typed));
                        break;
                    case FieldKind.Numeric:
                        // Value-mode box: the model's rules shape the text and the number.
                        mState.Text = ClassicRules.NumericBoxText(typed, mState.NumberValue, Spec.Minimum, Spec.Maximum, Spec.DecimalPlaces, out var numberValue);
                        mState.NumberValue = numberValue;
                        break;
                    default: mState.Text = typed; break;
                }
                // Every edit clears the dropped value. The system picker's properties are raised
                // too, because they are all derived from Text.
                mDropped = null;
                Changed("Text", "SelectedSystem", "SystemFamily", "SystemName", "DroppedValue", "HasDropped", "DroppedTag");
                mOwner.FieldChanged(this);
            }
        }
        public bool Checked
        {
            get => mState.Checked;
            set { if (mState.Checked == value) return; mState.Checked = value; Changed("Checked", "CheckText"); mOwner.FieldChanged(this); }
        }
        /// The switch's printed value, بله / خیر: the switch owns the word beside it, so the
        /// table cell reads what the document will say.
        public string CheckText => mState.Checked ? "بله" : "خیر";
        /// Moves this row into the printed-parameters table.
        public bool Print
        {
            get => mState.Print;
            set { if (mState.Print == value) return; mState.Print = value; Changed("Print"); mOwner.PrintChanged(); }
        }
        public SystemItem SelectedSystem
        {
            // Matches on the full stored Value, so two systems with the same Name in different
            // families stay distinct.
            get => SystemItems?.FirstOrDefault(i => i.Value == mState.Text);
            // Setting null goes through Text as an empty string and clears the selection.
            set => Text = value?.Value ?? "";
        }
        public string SystemFamily => SelectedSystem?.Family ?? "";
        public string SystemName => SelectedSystem?.Name ?? "انتخاب سیستم";

        /// <summary>
        /// A check field always counts as filled. A text field needs at least one non-whitespace
        /// character.
        /// </summary>
        public bool IsFilled => IsCheck || mState.Text.Trim().Length > 0;
        public bool IsMissing { get => mMissing; internal set => Set(ref mMissing, value); }
        public bool IsDimmed { get => mDimmed; internal set => Set(ref mDimmed, value); }
        public bool IsSearchHit { get => mSearchHit; internal set => Set(ref mSearchHit, value); }

        /// A value the fixed menu dropped stays visible and warned, never silently swapped.
        public string DroppedValue => mDropped;
        public bool HasDropped => mDropped != null;
        public string DroppedTip => "«" + mDropped + "» در فهرست این مورد نیست و با ذخیره پاک می\u200Cشود.";
        public string DroppedTag => "«" + mDropped + "» در فهرست نیست";

        internal void SetDropped(string value) { mDropped = value; Changed("DroppedValue", "HasDropped", "DroppedTip", "DroppedTag"); }
        internal void Refresh() => Changed("Items", "Text", "Checked", "CheckText", "Print", "SelectedSystem", "SystemFamily", "SystemName");

        public ICommand ResetCommand { get; }
        public ICommand TogglePrintCommand { get; }
        public ICommand ReadEtabsCommand { get; }
        public ICommand OpenMapCommand { get; }
        public ICommand PickerCommand { get; }

        /// Back to the value this field was loaded with.
        public void Reset()
        {
            // Goes through the public setters, so a reset notifies and calls FieldChanged like any
            // edit. A numeric field's loaded text passes through NumericBoxText again.
            if (IsCheck) Checked = mLoadedChecked; else Text = mLoadedText;
        }
    }

    /// <summary>
    /// Base for every view model here. Changed raises PropertyChanged once per name, in the order
    /// given.
    /// </summary>
    public abstract class Observable : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Changed(params string[] names)
        {
            foreach (var n in names) PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
        }
        /// <summary>
        /// Compares with the type's default equality comparer and raises nothing when the value is
        /// equal. The name defaults to the calling property, and the result tells the caller
        /// whether a change happened.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value; Changed(name); return true;
        }
    }

    public sealed class Command : ICommand
    {
        private readonly Action<object> mRun;
        private readonly Func<bool> mCan;
        /// <summary>
        /// With no can-delegate the command is always executable. Requery must be called for a
        /// bound control to ask CanExecute again.
        /// </summary>
        public Command(Action<object> run, Func<bool> can = null) { mRun = run; mCan = can; }
        public event EventHandler CanExecuteChanged;
        public void Requery() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        public bool CanExecute(object parameter) => mCan == null || mCan();
        public void Execute(object parameter) => mRun(parameter);
    }

    public sealed class MatrixRowViewModel : Observable
    {
        private bool mLocked;
        private string mLockedText = "";
        private string mLockedNote = "";
        private string mLockedTip = "";
        /// <summary>
        /// One matrix line pairing two fields, X and Y, under the row's label and unit.
        /// </summary>
        internal MatrixRowViewModel(MatrixRowLayout layout, FieldViewModel x, FieldViewModel y)
        {
            Label = layout.Label;
            Unit = layout.Unit;
            IsPeriod = layout.Period;
            X = x;
            Y = y;
            // Until the window's view model gives it the period sub-window, the period button runs the X
            // field's picker.
            PeriodCommand = new Command(_ => x.PickerCommand.Execute(null));
        }
        public string Label { get; }
        public string Unit { get; }
        public bool HasUnit => !string.IsNullOrEmpty(Unit);
        public bool IsPeriod { get; }
        public FieldViewModel X { get; }
        public FieldViewModel Y { get; }
        public ICommand PeriodCommand { get; internal set; }
        /// <summary>
        /// Never true while locked. For switches it compares Checked. For text both must be equal
        /// and non-empty: two empty cells give false, "3"/"3" gives true.
        /// </summary>
        public bool IsSame => !mLocked && (X.IsCheck ? X.Checked == Y.Checked : X.Text.Length > 0 && X.Text == Y.Text);
        internal void Refresh() => Changed("IsSame");

        public bool IsLocked => mLocked;
        public string LockedText => mLockedText;
        public string LockedNote => mLockedNote;
        public string LockedTip => mLockedTip;
        internal void SetLocked(bool locked, string text, string note, string tip)
        {
            // Returns without notifying when nothing differs, so repeated lock updates with the
            // same values cost nothing. IsSame is raised because it depends on the lock.
            if (mLocked == locked && mLockedText == text && mLockedNote == note && mLockedTip == tip) return;
            mLocked = locked; mLockedText = text; mLockedNote = note; mLockedTip = tip;
            Changed("IsLocked", "LockedText", "LockedNote", "LockedTip", "IsSame");
        }
    }

    /// One marker beside a storey name.
    public sealed class StoreyMark
    {
        internal StoreyMark(string text, string kind) { Text = text; Kind = kind; }
        public string Text { get; }
        public string Kind { get; }
    }

    public sealed class StoreyViewModel
    {
        internal StoreyViewModel(string name, IReadOnlyList<StoreyMark> marks, bool isLast) { Name = name; Marks = marks; IsLast = isLast; }
        public string Name { get; }
        public IReadOnlyList<StoreyMark> Marks { get; }
        public bool IsLast { get; }
    }

    public sealed class DerivedValue : Observable
    {
        /// <summary>
        /// The dash marks "no value yet". HasValue is raised only when Set reports an actual
        /// change.
        /// </summary>
        private string mValue = "—";
        internal DerivedValue(string caption) { Caption = caption; }
        public string Caption { get; }
        public string Value { get => mValue; internal set { if (Set(ref mValue, value)) Changed("HasValue"); } }
        public bool HasValue => mValue != "—";
    }

    public sealed class CardViewModel : Observable
    {
        private bool mNeed;
        private bool mVisible = true;
        private string mStripNote = "";
        private IReadOnlyList<StoreyViewModel> mStoreys = new StoreyViewModel[0];
        public ObservableCollection<FieldViewModel> Fields { get; } = new ObservableCollection<FieldViewModel>();
        public ObservableCollection<MatrixRowViewModel> Rows { get; } = new ObservableCollection<MatrixRowViewModel>();
        public ObservableCollection<DerivedValue> Derived { get; } = new ObservableCollection<DerivedValue>();
        /// <summary>
        /// Assigned by the owner. With the default empty sequence AllPrinted is true, since All on
        /// an empty set is true.
        /// </summary>
        public IEnumerable<FieldViewModel> AllFields { get; internal set; } = Array.Empty<FieldViewModel>();

        internal CardViewModel(CardLayout layout)
        {
            Layout = layout;
            TogglePrintCommand = new Command(_ => TogglePrint());
        }
        public CardLayout Layout { get; }
        public string Title => Layout.Title;
        public string EditionBadge => Layout.Edition == "V5" ? "ویرایش 5" : Layout.Edition == "V4" ? "ویرایش 4" : null;
        public bool HasEditionBadge => EditionBadge != null;
        public bool IsMatrix => Layout.Matrix;
        public bool IsStack => Layout.Stack;
        /// <summary>
        /// Matrix cards are the wide ones; SectionViewModel.RebuildRows gives each of them a row of
        /// its own.
        /// </summary>
        public bool IsWide => Layout.Matrix;
        public string ActionLabel => Layout.Action?.Label;
        public bool HasAction => Layout.Action != null;
        public ICommand ActionCommand { get; internal set; }
        public bool HasDerived => Derived.Count > 0;
        public bool IsVisible { get => mVisible; internal set => Set(ref mVisible, value); }
        public bool IsNeed { get => mNeed; internal set => Set(ref mNeed, value); }
        /// One-line summary telling which input is missing.
        public string StripNote { get => mStripNote; internal set => Set(ref mStripNote, value); }
        public IReadOnlyList<StoreyViewModel> Storeys { get => mStoreys; internal set => Set(ref mStoreys, value); }
        /// The card's print switch: on exactly when every field is printed out.
        public bool AllPrinted => AllFields.All(f => f.Print);
        public ICommand TogglePrintCommand { get; }
        /// <summary>
        /// If every field prints, all are switched off; otherwise all are switched on. Each field's
        /// Print setter notifies the owner, which is expected to call RefreshPrint, since
        /// AllPrinted is computed and never cached.
        /// </summary>
        private void TogglePrint() { var on = !AllPrinted; foreach (var f in AllFields) f.Print = on; }
        internal void RefreshPrint() => Changed("AllPrinted");
    }

    public sealed class CardRow
    {
        internal CardRow(CardViewModel first, CardViewModel second) { First = first; Second = second; }
        public CardViewModel First { get; }
        public CardViewModel Second { get; }   // null on a wide card's own row or a lone trailing card
        public bool IsWide => First.IsWide;
    }

    public sealed class SectionViewModel : Observable
    {
        private int mFilled, mTotal, mNeeds;
        private bool mSelected;
        private int mHits;
        private bool mSearching;
        public ObservableCollection<CardViewModel> Cards { get; } = new ObservableCollection<CardViewModel>();
        /// Ordered rows for the body: pairs of visible narrow cards, wide cards own rows.
        public ObservableCollection<CardRow> Rows { get; } = new ObservableCollection<CardRow>();
        internal SectionViewModel(SectionLayout layout) { Layout = layout; }
        public SectionLayout Layout { get; }
        public string Id => Layout.Id;
        public string Title => Layout.Title;
        public string Icon => Layout.Icon switch
        {
            "id" => "🏷", "building" => "🏢", "wave" => "〜",
            "layers" => "▤", "list" => "☰", "clip" => "📎", _ => "•"
        };
        public bool IsUserRows => Layout.UserRows;
        public bool IsAttachments => Layout.Attachments;

        /// <summary>
        /// Packs the visible cards in order. Narrow cards N1, N2, wide W, narrow N3 give (N1,N2),
        /// (W), (N3). For N1, W, N2, N3 the pending N1 is flushed alone before W: (N1), (W),
        /// (N2,N3).
        /// </summary>
        internal void RebuildRows()
        {
            var rows = new List<CardRow>();
            CardViewModel pending = null;
            foreach (var card in Cards.Where(c => c.IsVisible))
            {
                if (card.IsWide) { if (pending != null) { rows.Add(new CardRow(pending, null)); pending = null; } rows.Add(new CardRow(card, null)); continue; }
                if (pending == null) pending = card; else { rows.Add(new CardRow(pending, card)); pending = null; }
            }
            if (pending != null) rows.Add(new CardRow(pending, null));
            // Rebuild only on an actual shape change: a needless rebuild re-creates
            // every row element.
            var same = rows.Count == Rows.Count && rows.Zip(Rows, (a, b) => a.First == b.First && a.Second == b.Second).All(x => x);
            if (same) return;
            Rows.Clear();
            foreach (var row in rows) Rows.Add(row);
        }

        public int Filled => mFilled;
        public int Total => mTotal;
        public int Needs => mNeeds;
        /// <summary>
        /// Missing inputs take precedence: two needs show "2 لازم", otherwise filled over total
        /// such as "3/5".
        /// </summary>
        public string Badge => mNeeds > 0 ? mNeeds + " لازم" : mFilled + "/" + mTotal;
        /// <summary>
        /// With no needs and filled equal to total, including 0 of 0, the kind is "full".
        /// </summary>
        public string BadgeKind => mNeeds > 0 ? "need" : mFilled == mTotal ? "full" : "part";
        public string CountText => mFilled + " از " + mTotal + " مورد";
        public bool IsSelected { get => mSelected; set => Set(ref mSelected, value); }
        internal void SetCounts(int filled, int total, int needs)
        {
            // All six derived properties are raised together because each reads these three
            // counts.
            mFilled = filled; mTotal = total; mNeeds = needs;
            Changed("Filled", "Total", "Needs", "Badge", "BadgeKind", "CountText");
        }

        public int SearchHits => mHits;
        /// <summary>
        /// When no search is running, both HasSearchHits and IsSearchMiss are false, so neither hit
        /// nor miss styling shows.
        /// </summary>
        public bool HasSearchHits => mSearching && mHits > 0;
        public bool IsSearchMiss => mSearching && mHits == 0;
        public string SearchBadge => mHits + " یافته";
        internal void SetSearch(bool searching, int hits)
        {
            mSearching = searching; mHits = hits;
            Changed("SearchHits", "HasSearchHits", "IsSearchMiss", "SearchBadge");
        }
    }

    public sealed class SearchHit
    {
        internal SearchHit(string key, string sectionId, string sectionTitle, string label, int at, int length, string value)
        {
            Key = key;
            SectionId = sectionId;
            SectionTitle = sectionTitle;
            Label = label;
            Value = value;
            // split the label around the matched span
            if (at >= 0)
            {
                Before = label.Substring(0, at);
                Match = label.Substring(at, length);
                After = label.Substring(at + length);
            }
            else { Before = label; Match = ""; After = ""; }
        }
        public string Key { get; }
        public string SectionId { get; }
        public string SectionTitle { get; }
        public string Label { get; }
        public string Before { get; }
        public string Match { get; }
        public string After { get; }
        public string Value { get; }
        public bool HasValue => Value.Length > 0;
    }

    public sealed class ReviewItem
    {
        internal ReviewItem(string level, string title, string text, string key) { Level = level; Title = title; Text = text; Key = key; }
        public string Level { get; }
        public string Title { get; }
        public string Text { get; }
        /// Jump target key; null when there is nothing to jump to.
        public string Key { get; }
        public bool CanJump => Key != null;
        /// <summary>
        /// Only the strings "warn" and "err" are recognised; any other level is neither warning nor
        /// error.
        /// </summary>
        public bool IsWarn => Level == "warn";
        public bool IsError => Level == "err";
    }

    public sealed class PreviewRow
    {
        internal PreviewRow(string label, string value, string key) { Label = label; Value = value; Key = key; }
        public string Label { get; }
        public string Value { get; }
        /// Field key the row maps to.
        public string Key { get; }
    }

    public sealed class UserRowViewModel : Observable
    {
        private readonly ProjectInfoViewModel mOwner;
        /// <summary>
        /// Wraps one user-added row and writes edits straight into that UserRow.
        /// </summary>
        internal UserRowViewModel(ProjectInfoViewModel owner, UserRow row)
        {
            mOwner = owner;
            Row = row;
            RemoveCommand = new Command(_ => mOwner.RemoveUserRow(this));
            TogglePrintCommand = new Command(_ => Print = !Print);
        }
        internal UserRow Row { get; }
        public string Label
        {
            get => Row.Label ?? "";
            // Null and empty count as the same label, so clearing an already empty cell raises
            // nothing. FieldChanged receives null because a user row has no FieldViewModel.
            set { if ((Row.Label ?? "") == (value ?? "")) return; Row.Label = value; Changed("Label"); mOwner.FieldChanged(null); }
        }
        public string Value
        {
            get => Row.Value ?? "";
            set { if ((Row.Value ?? "") == (value ?? "")) return; Row.Value = value; Changed("Value"); mOwner.FieldChanged(null); }
        }
        public bool Print
        {
            get => Row.Print;
            // Like a field's Print, a change notifies the owner so the printed-parameters table
            // and card switches can refresh.
            set { if (Row.Print == value) return; Row.Print = value; Changed("Print"); mOwner.PrintChanged(); }
        }
        public ICommand RemoveCommand { get; }
        public ICommand TogglePrintCommand { get; }
    }
}
