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
