using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using System;
using Telerik.WinControls.UI;

namespace CynoVo
{
    [DesignerGenerated]
    public partial class LoadBox : UserControl
    {
        // UserControl overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private IContainer components;

        internal virtual RadTextBox RadTextBox1
        {
            get
            {
                return _RadTextBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                KeyPressEventHandler withEventsField__RadTextBox1_KeyPress = RadTextBox1_KeyPress;
                EventHandler withEventsField__RadTextBox1_Enter = RadTextBox1_Enter;
                KeyEventHandler withEventsField__RadTextBox1_KeyDown = RadTextBox1_KeyDown;
                EventHandler withEventsField__RadTextBox1_TextChanged = RadTextBox1_TextChanged;
                if (_RadTextBox1 is object)
                {
                    _RadTextBox1.KeyPress -= withEventsField__RadTextBox1_KeyPress;
                    _RadTextBox1.Enter -= withEventsField__RadTextBox1_Enter;
                    _RadTextBox1.KeyDown -= withEventsField__RadTextBox1_KeyDown;
                    _RadTextBox1.TextChanged -= withEventsField__RadTextBox1_TextChanged;
                }

                _RadTextBox1 = value;
                if (_RadTextBox1 is object)
                {
                    _RadTextBox1.KeyPress += withEventsField__RadTextBox1_KeyPress;
                    _RadTextBox1.Enter += withEventsField__RadTextBox1_Enter;
                    _RadTextBox1.KeyDown += withEventsField__RadTextBox1_KeyDown;
                    _RadTextBox1.TextChanged += withEventsField__RadTextBox1_TextChanged;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RadTextBox _RadTextBox1;
        internal virtual Label LoadLabel
        {
            get
            {
                return _LoadLabel;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _LoadLabel = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label _LoadLabel;
        internal virtual Button AddButton
        {
            get
            {
                return _AddButton;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler withEventsField__AddButton_Click = AddButton_Click;
                if (_AddButton is object)
                {
                    _AddButton.Click -= withEventsField__AddButton_Click;
                }

                _AddButton = value;
                if (_AddButton is object)
                {
                    _AddButton.Click += withEventsField__AddButton_Click;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Button _AddButton;
        internal virtual Button DeleteButton
        {
            get
            {
                return _DeleteButton;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler withEventsField__DeleteButton_Click = Button2_Click;
                if (_DeleteButton is object)
                {
                    _DeleteButton.Click -= withEventsField__DeleteButton_Click;
                }

                _DeleteButton = value;
                if (_DeleteButton is object)
                {
                    _DeleteButton.Click += withEventsField__DeleteButton_Click;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Button _DeleteButton;
        internal virtual RadioButton SeismicRadioButton
        {
            get
            {
                return _SeismicRadioButton;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _SeismicRadioButton = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RadioButton _SeismicRadioButton;
        internal virtual RadioButton OtherRadioButton
        {
            get
            {
                return _OtherRadioButton;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _OtherRadioButton = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RadioButton _OtherRadioButton;
        internal virtual RadCheckedDropDownList LoadsRadCheckedDropDownList
        {
            get
            {
                return _LoadsRadCheckedDropDownList;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                RadCheckedListDataItemEventHandler withEventsField__LoadsRadCheckedDropDownList_ItemCheckedChanged = LoadsRadCheckedDropDownList_ItemCheckedChanged;
                RadPopupClosedEventHandler withEventsField__LoadsRadCheckedDropDownList_PopupClosed = LoadsRadCheckedDropDownList_PopupClosed;
                CancelEventHandler withEventsField__LoadsRadCheckedDropDownList_PopupOpening = LoadsRadCheckedDropDownList_PopupOpening;
                EventHandler withEventsField__LoadsRadCheckedDropDownList_GotFocus = LoadsRadCheckedDropDownList_GotFocus;
                if (_LoadsRadCheckedDropDownList is object)
                {
                    _LoadsRadCheckedDropDownList.ItemCheckedChanged -= withEventsField__LoadsRadCheckedDropDownList_ItemCheckedChanged;
                    _LoadsRadCheckedDropDownList.PopupClosed -= withEventsField__LoadsRadCheckedDropDownList_PopupClosed;
                    _LoadsRadCheckedDropDownList.PopupOpening -= withEventsField__LoadsRadCheckedDropDownList_PopupOpening;
                    _LoadsRadCheckedDropDownList.GotFocus -= withEventsField__LoadsRadCheckedDropDownList_GotFocus;
                }

                _LoadsRadCheckedDropDownList = value;
                if (_LoadsRadCheckedDropDownList is object)
                {
                    _LoadsRadCheckedDropDownList.ItemCheckedChanged += withEventsField__LoadsRadCheckedDropDownList_ItemCheckedChanged;
                    _LoadsRadCheckedDropDownList.PopupClosed += withEventsField__LoadsRadCheckedDropDownList_PopupClosed;
                    _LoadsRadCheckedDropDownList.PopupOpening += withEventsField__LoadsRadCheckedDropDownList_PopupOpening;
                    _LoadsRadCheckedDropDownList.GotFocus += withEventsField__LoadsRadCheckedDropDownList_GotFocus;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RadCheckedDropDownList _LoadsRadCheckedDropDownList;
        internal virtual RadPopupContainer RadPopupContainer1
        {
            get
            {
                return _RadPopupContainer1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _RadPopupContainer1 = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RadPopupContainer _RadPopupContainer1;
        internal virtual Label Label1
        {
            get
            {
                return _Label1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label _Label1;
        internal virtual PictureBox PictureBox1
        {
            get
            {
                return _PictureBox1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                MouseEventHandler withEventsField__PictureBox1_MouseUp = PictureBox1_MouseUp;
                if (_PictureBox1 is object)
                {
                    _PictureBox1.MouseUp -= withEventsField__PictureBox1_MouseUp;
                }

                _PictureBox1 = value;
                if (_PictureBox1 is object)
                {
                    _PictureBox1.MouseUp += withEventsField__PictureBox1_MouseUp;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PictureBox _PictureBox1;
        internal virtual RadPopupEditor RadPopupEditor1
        {
            get
            {
                return _RadPopupEditor1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _RadPopupEditor1 = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RadPopupEditor _RadPopupEditor1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ItemsValueChangedEventHandler ItemsValueChangedEvent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AddItemValueChangedEventHandler AddItemValueChangedEvent;
    }
}
