using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace CynoVo
{
    [DesignerGenerated()]
    public partial class MyRadPopupEditor : UserControl
    {
        public MyRadPopupEditor()
        {
            InitializeComponent();
        }

        // UserControl overrides Dispose to clean up the component list.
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
            RadPopupEditor1 = new RadPopupEditor();
            SuspendLayout();
            // 
            // RadPopupEditor1
            // 
            RadPopupEditor1.Dock = DockStyle.Fill;
            RadPopupEditor1.Location = new System.Drawing.Point(0, 0);
            RadPopupEditor1.Name = "RadPopupEditor1";
            RadPopupEditor1.Size = new System.Drawing.Size(150, 22);
            RadPopupEditor1.TabIndex = 0;
            // 
            // MyRadPopupEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(RadPopupEditor1);
            Name = "MyRadPopupEditor";
            Size = new System.Drawing.Size(150, 22);
            ResumeLayout(false);
        }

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
    }
}
