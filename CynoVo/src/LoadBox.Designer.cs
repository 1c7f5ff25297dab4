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

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            LoadLabel = new Label();
            SeismicRadioButton = new RadioButton();
            OtherRadioButton = new RadioButton();
            PictureBox1 = new PictureBox();
            RadTextBox1 = new RadTextBox();
            AddButton = new Button();
            DeleteButton = new Button();
            LoadsRadCheckedDropDownList = new RadCheckedDropDownList();
            RadPopupEditor1 = new RadPopupEditor();
            RadPopupContainer1 = new RadPopupContainer();
            Label1 = new Label();
            ((ISupportInitialize)PictureBox1).BeginInit();
            RadPopupContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // LoadLabel
            // 
            LoadLabel.AutoSize = true;
            LoadLabel.Location = new System.Drawing.Point(3, 8);
            LoadLabel.Name = "LoadLabel";
            LoadLabel.TabIndex = 0;
            LoadLabel.Text = "LoadLabel";
            // 
            // SeismicRadioButton
            // 
            SeismicRadioButton.AutoSize = true;
            SeismicRadioButton.Location = new System.Drawing.Point(160, 6);
            SeismicRadioButton.Name = "SeismicRadioButton";
            SeismicRadioButton.TabIndex = 1;
            SeismicRadioButton.Text = "Seismic";
            SeismicRadioButton.UseVisualStyleBackColor = true;
            // 
            // OtherRadioButton
            // 
            OtherRadioButton.AutoSize = true;
            OtherRadioButton.Location = new System.Drawing.Point(265, 6);
            OtherRadioButton.Name = "OtherRadioButton";
            OtherRadioButton.TabIndex = 2;
            OtherRadioButton.Text = "Other";
            OtherRadioButton.UseVisualStyleBackColor = true;
            // 
            // PictureBox1
            // 
            PictureBox1.Cursor = Cursors.Hand;
            PictureBox1.Location = new System.Drawing.Point(392, 6);
            PictureBox1.Name = "PictureBox1";
            PictureBox1.Size = new System.Drawing.Size(20, 20);
            PictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            PictureBox1.TabIndex = 3;
            PictureBox1.TabStop = false;
            // 
            // RadTextBox1
            // 
            RadTextBox1.Location = new System.Drawing.Point(3, 34);
            RadTextBox1.Name = "RadTextBox1";
            RadTextBox1.Size = new System.Drawing.Size(150, 20);
            RadTextBox1.TabIndex = 4;
            // 
            // AddButton
            // 
            AddButton.Enabled = false;
            AddButton.Location = new System.Drawing.Point(160, 32);
            AddButton.Name = "AddButton";
            AddButton.Size = new System.Drawing.Size(70, 24);
            AddButton.TabIndex = 5;
            AddButton.Text = "Add";
            AddButton.UseVisualStyleBackColor = true;
            // 
            // DeleteButton
            // 
            DeleteButton.Enabled = false;
            DeleteButton.Location = new System.Drawing.Point(236, 32);
            DeleteButton.Name = "DeleteButton";
            DeleteButton.Size = new System.Drawing.Size(70, 24);
            DeleteButton.TabIndex = 6;
            DeleteButton.Text = "Delete";
            DeleteButton.UseVisualStyleBackColor = true;
            // 
            // LoadsRadCheckedDropDownList
            // 
            LoadsRadCheckedDropDownList.Location = new System.Drawing.Point(3, 62);
            LoadsRadCheckedDropDownList.Name = "LoadsRadCheckedDropDownList";
            LoadsRadCheckedDropDownList.Size = new System.Drawing.Size(303, 22);
            LoadsRadCheckedDropDownList.TabIndex = 7;
            // 
            // Label1
            // 
            Label1.Dock = DockStyle.Fill;
            Label1.Location = new System.Drawing.Point(0, 0);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(250, 60);
            Label1.TabIndex = 0;
            Label1.Text = "Type a load pattern name and press Add or Enter; check the patterns in the list.";
            // 
            // RadPopupContainer1
            // 
            RadPopupContainer1.Controls.Add(Label1);
            RadPopupContainer1.Location = new System.Drawing.Point(3, 90);
            RadPopupContainer1.Name = "RadPopupContainer1";
            RadPopupContainer1.Size = new System.Drawing.Size(250, 60);
            RadPopupContainer1.TabIndex = 9;
            // 
            // RadPopupEditor1
            // 
            RadPopupEditor1.AssociatedControl = RadPopupContainer1;
            RadPopupEditor1.Location = new System.Drawing.Point(312, 62);
            RadPopupEditor1.Name = "RadPopupEditor1";
            RadPopupEditor1.Size = new System.Drawing.Size(100, 22);
            RadPopupEditor1.TabIndex = 8;
            // 
            // LoadBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(LoadLabel);
            Controls.Add(SeismicRadioButton);
            Controls.Add(OtherRadioButton);
            Controls.Add(PictureBox1);
            Controls.Add(RadTextBox1);
            Controls.Add(AddButton);
            Controls.Add(DeleteButton);
            Controls.Add(LoadsRadCheckedDropDownList);
            Controls.Add(RadPopupEditor1);
            Controls.Add(RadPopupContainer1);
            Name = "LoadBox";
            Size = new System.Drawing.Size(420, 92);
            ((ISupportInitialize)PictureBox1).EndInit();
            RadPopupContainer1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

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
                EventHandler withEventsField__DeleteButton_Click = DeleteButton_Click;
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
