// Stand-in for Telerik UI for WinForms' RadCheckedDropDownList and its items, element and event
// types (Telerik.WinControls.UI): a box listing the checked items whose popup is a CheckedListBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// A box shows the checked items' texts joined by "; ". A press opens a CheckedListBox popup
    /// built afresh from the items. Ticking an entry there sets Checked on its item, which redraws
    /// the box and raises ItemCheckedChanged. Items.Add always makes a checked-list item.
    /// </summary>
    public delegate void RadCheckedListDataItemEventHandler(object sender, RadCheckedListDataItemEventArgs e);

    public delegate void RadPopupClosedEventHandler(object sender, RadPopupClosedEventArgs args);

    public class RadCheckedListDataItemEventArgs : EventArgs { }

    public class RadPopupClosedEventArgs : EventArgs { }

    public class RadListDataItem
    {
        public RadListDataItem(string text) => Text = text;

        public string Text { get; }
        internal RadCheckedDropDownList Owner { get; set; }
    }

    public class RadCheckedListDataItem : RadListDataItem
    {
        private bool isChecked;

        public RadCheckedListDataItem(string text) : base(text) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                Owner?.OnItemCheckedChanged();
            }
        }
    }

    public class RadListDataItemCollection : IEnumerable<RadListDataItem>
    {
        private readonly List<RadListDataItem> items = new List<RadListDataItem>();
        private readonly RadCheckedDropDownList owner;

        internal RadListDataItemCollection(RadCheckedDropDownList owner) => this.owner = owner;

        public int Count => items.Count;

        public RadListDataItem Add(string text)
        {
            var item = new RadCheckedListDataItem(text);
            Add(item);
            return item;
        }

        private void Add(RadListDataItem item)
        {
            item.Owner = owner;
            items.Add(item);
            owner.Invalidate();
        }

        public bool Contains(string text) => items.Any(i => i.Text == text);

        public void Clear()
        {
            items.Clear();
            owner.Invalidate();
        }

        public IEnumerator<RadListDataItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RadCheckedDropDownListElement
    {
        public bool IsPopupOpen { get; internal set; }
        public bool AutoSize { get; set; } = true;
        public int DropDownHeight { get; set; } = 106;
    }

    public class RadCheckedDropDownList : DropDownBox
    {
        public RadCheckedDropDownList() => Items = new RadListDataItemCollection(this);

        public RadListDataItemCollection Items { get; }
        public RadCheckedDropDownListElement DropDownListElement { get; } = new RadCheckedDropDownListElement();

        public event RadCheckedListDataItemEventHandler ItemCheckedChanged;
        public event CancelEventHandler PopupOpening;
        public event RadPopupClosedEventHandler PopupClosed;

        protected override string BoxText =>
            string.Join("; ", Items.OfType<RadCheckedListDataItem>().Where(i => i.Checked).Select(i => i.Text));

        internal void OnItemCheckedChanged()
        {
            Invalidate();
            ItemCheckedChanged?.Invoke(this, new RadCheckedListDataItemEventArgs());
        }

        protected override void OpenPopup()
        {
            if (DropDownListElement.IsPopupOpen) return;
            var e = new CancelEventArgs();
            PopupOpening?.Invoke(this, e);
            if (e.Cancel) return;
            var list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, BorderStyle = BorderStyle.None };
            var checkable = Items.OfType<RadCheckedListDataItem>().ToList();
            foreach (var item in checkable) list.Items.Add(item.Text, item.Checked);
            // The popup's Index matches the position in checkable because both lists hold the
            // items in the same order.
            list.ItemCheck += (s, a) => checkable[a.Index].Checked = a.NewValue == CheckState.Checked;
            var popup = new ToolStripDropDown { Padding = Padding.Empty };
            popup.Items.Add(new ToolStripControlHost(list) { AutoSize = false, Width = Width, Height = DropDownListElement.DropDownHeight });
            popup.Closed += (s, a) =>
            {
                DropDownListElement.IsPopupOpen = false;
                PopupClosed?.Invoke(this, new RadPopupClosedEventArgs());
            };
            DropDownListElement.IsPopupOpen = true;
            popup.Show(this, 0, Height);
        }
    }
}
