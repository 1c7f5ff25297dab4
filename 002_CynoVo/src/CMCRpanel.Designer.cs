using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualBasic.CompilerServices;

namespace CynoVo
{
	[DesignerGenerated()]
	public partial class CMCRpanel : System.Windows.Forms.UserControl
	{
		// UserControl overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && (components != null))
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		// Required by the Windows Form Designer
		private IContainer components;

		internal System.Windows.Forms.Label LabelCRy;
		internal System.Windows.Forms.Label LabelCMx;
		internal System.Windows.Forms.Label LabelCRx;
		internal System.Windows.Forms.Label LabelCMy;
		internal System.Windows.Forms.Label LabelStory;
		internal Telerik.WinControls.UI.RadChartView RadChartView1;
		internal Telerik.WinControls.UI.RadScrollablePanel RadScrollablePanel1;
		private Telerik.WinControls.UI.RadPictureBox _RadPictureBox1;
		internal System.Windows.Forms.ToolTip ToolTip1;
		internal Telerik.WinControls.CircleShape CircleShape1;
		internal Telerik.WinControls.ChamferedRectShape ChamferedRectShape1;
		internal Telerik.WinControls.RoundRectShape RoundRectShape1;
		private Telerik.WinControls.Shapes.PathElementShape PathElementShape1;
		internal Telerik.WinControls.UI.DiamondShape DiamondShape1;
		internal Telerik.WinControls.UI.TrackBarRThumbShape TrackBarRThumbShape1;
		internal Telerik.WinControls.UI.TabVsShape TabVsShape1;
		internal Telerik.WinControls.UI.TabIEShape TabIEShape1;
		internal Telerik.WinControls.Tests.QAShape QaShape1;
		internal Telerik.WinControls.Tests.DonutShape DonutShape1;
		internal Telerik.WinControls.Tests.MediaShape MediaShape1;
		internal Telerik.WinControls.UI.HeartShape HeartShape1;
		private Telerik.WinControls.UI.Callout.CalloutElementShape CalloutElementShape1;
		internal Telerik.WinControls.EllipseShape EllipseShape1;
		internal Telerik.WinControls.RootRadElement object_a479c8a8_0e40_409f_8079_918f362fdb91;
		internal Telerik.WinControls.UI.TabItemShape TabItemShape1;
		internal Telerik.WinControls.UI.TrackBarDThumbShape TrackBarDThumbShape1;
		internal Telerik.WinControls.UI.TrackBarUThumbShape TrackBarUThumbShape1;
		internal System.Windows.Forms.Label LabelLeng;
		internal System.Windows.Forms.Panel Panel1;
		internal Telerik.WinControls.RootRadElement object_cea2eecb_58de_41d0_a335_ddb290edbb50;
		internal System.Windows.Forms.ListBox ListBox1;

		internal virtual Telerik.WinControls.UI.RadPictureBox RadPictureBox1
		{
			get
			{
				return _RadPictureBox1;
			}
			set
			{
				if (_RadPictureBox1 != null)
					_RadPictureBox1.Click -= RadPictureBox1_Click;
				_RadPictureBox1 = value;
				if (_RadPictureBox1 != null)
					_RadPictureBox1.Click += RadPictureBox1_Click;
			}
		}
	}
}
