/*
 * Provides a panel for naming and choosing load patterns. Non-blank text confirmed by Add or Enter
 * is passed, together with the checked drop-down list, to AddItemValueChanged subscribers, and
 * this control never adds to the list itself. Delete empties the list after a yes/no question,
 * while check changes and closing the list's popup raise ItemsValueChanged with true. Add is
 * enabled only while the trimmed text is non-empty, and Delete is re-enabled from the item count
 * after each add, delete or check change. Public properties expose the radio buttons as text, the
 * label, two visibility flags, and the inner button and list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using System;
using Microsoft.VisualBasic;
using Telerik.WinControls.UI;

namespace CynoVo
{
    public partial class LoadBox
    {
        public LoadBox()
        {
            // The designer assigns every control through its property, and those setters attach
            // the handlers below, so a control replaced later must also go through its property to
            // stay wired.
            InitializeComponent();
        }

        /// <summary>
        /// Subscribers receive the live text box and list rather than the text, so they read the
        /// text themselves and may change both controls.
        /// </summary>
        public delegate void AddItemValueChangedEventHandler(RadTextBox textBox, RadCheckedDropDownList loadsList);

        public event AddItemValueChangedEventHandler AddItemValueChanged
        {
            add
            {
                // Lock-free subscribe: Combine builds a new delegate from the snapshot, and
                // CompareExchange stores it only if no other thread changed the field meanwhile;
                // otherwise the loop retries with the value it found.
                var handler = AddItemValueChangedEvent;
                AddItemValueChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (AddItemValueChangedEventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref AddItemValueChangedEvent, newHandler, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }

            remove
            {
                // Same retry pattern; Delegate.Remove of a handler that is not subscribed leaves
                // the invocation list unchanged.
                var handler = AddItemValueChangedEvent;
                AddItemValueChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (AddItemValueChangedEventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref AddItemValueChangedEvent, newHandler, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }
        }

        /// <summary>
        /// Raised with true after the delete question, whatever the answer, after a check change made
        /// while the popup is closed, and when the popup closes.
        /// </summary>
        public delegate void ItemsValueChangedEventHandler(bool value);

        public event ItemsValueChangedEventHandler ItemsValueChanged
        {
            add
            {
                var handler = ItemsValueChangedEvent;
                ItemsValueChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (ItemsValueChangedEventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ItemsValueChangedEvent, newHandler, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }

            remove
            {
                var handler = ItemsValueChangedEvent;
                ItemsValueChangedEventHandler comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (ItemsValueChangedEventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ItemsValueChangedEvent, newHandler, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }
        }

        /// <summary>
        /// Exposes the check state as text: the getter yields "True" or "False", and the setter
        /// parses with Visual Basic rules, so those two values round-trip and text that is neither
        /// a Boolean nor a number throws InvalidCastException.
        /// </summary>
        public string SeismicRadioButtonChecked
        {
            get
            {
                return Conversions.ToString(SeismicRadioButton.Checked);
            }

            set
            {
                SeismicRadioButton.Checked = Conversions.ToBoolean(value);
            }
        }

        public string OtherRadioButtonChecked
        {
            get
            {
                return Conversions.ToString(OtherRadioButton.Checked);
            }

            set
            {
                OtherRadioButton.Checked = Conversions.ToBoolean(value);
            }
        }

        /// <summary>
        /// Setting this goes through the DeleteButton property, which moves the Click handler from
        /// the old button to the new one; the new button is not added to Controls.
        /// </summary>
        public Button MyDeleteButton
        {
            get
            {
                return DeleteButton;
            }

            set
            {
                DeleteButton = value;
            }
        }

        /// <summary>
        /// Setting this goes through the designer property, which moves all four list handlers to
        /// the new list; the new list is not added to Controls.
        /// </summary>
        public RadCheckedDropDownList MyLoadRadCheckedDropDownList
        {
            get
            {
                return LoadsRadCheckedDropDownList;
            }

            set
            {
                LoadsRadCheckedDropDownList = value;
            }
        }

        public bool RadPopupEditor1Visibility
        {
            get
            {
                return RadPopupEditor1.Visible;
            }

            set
            {
                RadPopupEditor1.Visible = value;
            }
        }

        public bool PictureBox1Visibility
        {
            get
            {
                return PictureBox1.Visible;
            }

            set
            {
                PictureBox1.Visible = value;
            }
        }

        public string LoadLabelText
        {
            get
            {
                return LoadLabel.Text;
            }

            set
            {
                LoadLabel.Text = value;
            }
        }

        private void PictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // Opens the popup editor's drop-down, whose associated container holds the usage hint
            // label.
            RadPopupEditor1.PopupEditorElement.ShowPopup();
            RadPopupEditor1.PopupEditorElement.ShowPopup();
        }

        private void RadTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            string mPers = "ض ص ث ق ف غ ع ه خ ح ج چ ش س ی ب ل ا ت ن م ک گ ظ ط ز ر ذ د ئ و پ ژ";
            // InStr returns a 1-based position, or 0 when the character is absent, so any key
            // whose character appears in mPers is swallowed, including a space, because mPers
            // separates its characters with spaces.
            if (Strings.InStr(mPers, Conversions.ToString(e.KeyChar), CompareMethod.Binary) == 0)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs for the Add button and for Enter in the text box; the blank check is the only guard
        /// on the Enter path, because that call bypasses the button's Enabled state.
        /// </summary>
        private void AddButton_Click(object sender, EventArgs e)
        {
            if (Operators.CompareString(RadTextBox1.Text.Trim(), "", false) == 0)
                return;

            if (Operators.CompareString(RadTextBox1.Text.Trim(), "", false) != 0)
            {
                if (LoadsRadCheckedDropDownList.Items.Contains(RadTextBox1.Text.Trim()))
                {
                    // A name already in the list only shows a notice; no event is raised and the
                    // text stays in the box.
                    MessageBox.Show("آیتم با نام مشابه قبلا اضافه شده است.", "DalnoroMohaseb", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
                else
                {
                    // The list changes only if a subscriber adds the item, so with no subscriber
                    // Add has no visible effect.
                    var handler = AddItemValueChangedEvent;
                    if (handler is object)
                    {
                        handler(RadTextBox1, LoadsRadCheckedDropDownList);
                    }
                }
            }

            // Read after the subscribers have run, so an item they added enables Delete.
            DeleteButton.Enabled = LoadsRadCheckedDropDownList.Items.Count > 0;
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The question includes the load label's text, and only a Yes answer clears the list.
            var mMsg = MessageBox.Show(string.Format("آیا مایل به حذف تمام آیتم های مربوط به الگوی بار {0} هستید؟", LoadLabelText), "DalnoroMohaseb", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            if (mMsg == DialogResult.Yes)
            {
                if (LoadsRadCheckedDropDownList.Items.Count != 0)
                {
                    var items = new List<RadListDataItem>();
                    foreach (var item in LoadsRadCheckedDropDownList.Items)
                        items.Add(item);
                    foreach (var item in items)
                        LoadsRadCheckedDropDownList.Items.Clear();
                }
            }

            // Set whatever the answer, so the button matches the list.
            DeleteButton.Enabled = LoadsRadCheckedDropDownList.Items.Count > 0;
            var handler = ItemsValueChangedEvent;
            if (handler is object)
            {
                handler(true);
            }
        }

        private void RadTextBox1_Enter(object sender, EventArgs e)
        {
            // Switches the keyboard to the input language for the "En" culture each time the box
            // gains focus.
            InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(new CultureInfo("En"));
        }

        private void RadTextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter behaves like pressing Add.
            if (e.KeyCode == Keys.Return)
                AddButton_Click(null, null);
        }

        private void LoadsRadCheckedDropDownList_ItemCheckedChanged(object sender, RadCheckedListDataItemEventArgs e)
        {
            // While the popup is open, a check change only updates Delete here; PopupClosed then
            // raises one ItemsValueChanged for all of them, so subscribers get one notice per
            // popup session rather than one per check.
            if (!LoadsRadCheckedDropDownList.DropDownListElement.IsPopupOpen)
            {
                var handler = ItemsValueChangedEvent;
                if (handler is object)
                {
                    handler(true);
                }
            }

            DeleteButton.Enabled = LoadsRadCheckedDropDownList.Items.Count > 0;
        }

        private void LoadsRadCheckedDropDownList_PopupClosed(object sender, RadPopupClosedEventArgs args)
        {
            var handler = ItemsValueChangedEvent;
            if (handler is object)
            {
                handler(true);
            }
        }

        private void RadTextBox1_TextChanged(object sender, System.EventArgs e)
        {
            // The text is trimmed, so whitespace-only text such as "  " keeps Add disabled.
            AddButton.Enabled = Operators.CompareString(RadTextBox1.Text.Trim(), "", false) != 0;
        }

        private void LoadsRadCheckedDropDownList_PopupOpening(object sender, CancelEventArgs e)
        {
            // AutoSize is turned off so the fixed drop-down height of 80 is used; the same
            // settings are also applied on focus, before any popup opens.
            LoadsRadCheckedDropDownList.DropDownListElement.AutoSize = false;
            LoadsRadCheckedDropDownList.DropDownListElement.DropDownHeight = 80;
        }

        private void LoadsRadCheckedDropDownList_GotFocus(object sender, EventArgs e)
        {
            LoadsRadCheckedDropDownList.DropDownListElement.AutoSize = false;
            LoadsRadCheckedDropDownList.DropDownListElement.DropDownHeight = 80;
        }
    }
}
