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

		// NOTE: The following procedure is required by the Windows Form Designer
		// It can be modified using the Windows Form Designer.
		// Do not modify it using the code editor.
		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new Container();
			Panel1 = new System.Windows.Forms.Panel();
			LabelStory = new System.Windows.Forms.Label();
			LabelCMx = new System.Windows.Forms.Label();
			LabelCMy = new System.Windows.Forms.Label();
			LabelCRx = new System.Windows.Forms.Label();
			LabelCRy = new System.Windows.Forms.Label();
			LabelLeng = new System.Windows.Forms.Label();
			ListBox1 = new System.Windows.Forms.ListBox();
			RadPictureBox1 = new Telerik.WinControls.UI.RadPictureBox();
			RadScrollablePanel1 = new Telerik.WinControls.UI.RadScrollablePanel();
			RadChartView1 = new Telerik.WinControls.UI.RadChartView();
			ToolTip1 = new System.Windows.Forms.ToolTip(components);
			Panel1.SuspendLayout();
			RadScrollablePanel1.SuspendLayout();
			SuspendLayout();
			// 
			// Panel1
			// 
			Panel1.Controls.Add(LabelStory);
			Panel1.Controls.Add(LabelCMx);
			Panel1.Controls.Add(LabelCMy);
			Panel1.Controls.Add(LabelCRx);
			Panel1.Controls.Add(LabelCRy);
			Panel1.Controls.Add(LabelLeng);
			Panel1.Controls.Add(ListBox1);
			Panel1.Controls.Add(RadPictureBox1);
			Panel1.Dock = System.Windows.Forms.DockStyle.Left;
			Panel1.Location = new System.Drawing.Point(0, 0);
			Panel1.Name = "Panel1";
			Panel1.Size = new System.Drawing.Size(210, 420);
			Panel1.TabIndex = 0;
			// 
			// LabelStory
			// 
			LabelStory.AutoSize = true;
			LabelStory.Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold);
			LabelStory.Location = new System.Drawing.Point(6, 8);
			LabelStory.Name = "LabelStory";
			LabelStory.TabIndex = 0;
			LabelStory.Text = "Story:";
			// 
			// LabelCMx
			// 
			LabelCMx.AutoSize = true;
			LabelCMx.Location = new System.Drawing.Point(6, 34);
			LabelCMx.Name = "LabelCMx";
			LabelCMx.TabIndex = 1;
			LabelCMx.Text = "CMx =";
			// 
			// LabelCMy
			// 
			LabelCMy.AutoSize = true;
			LabelCMy.Location = new System.Drawing.Point(6, 54);
			LabelCMy.Name = "LabelCMy";
			LabelCMy.TabIndex = 2;
			LabelCMy.Text = "CMy =";
			// 
			// LabelCRx
			// 
			LabelCRx.AutoSize = true;
			LabelCRx.Location = new System.Drawing.Point(6, 74);
			LabelCRx.Name = "LabelCRx";
			LabelCRx.TabIndex = 3;
			LabelCRx.Text = "CRx =";
			// 
			// LabelCRy
			// 
			LabelCRy.AutoSize = true;
			LabelCRy.Location = new System.Drawing.Point(6, 94);
			LabelCRy.Name = "LabelCRy";
			LabelCRy.TabIndex = 4;
			LabelCRy.Text = "CRy =";
			// 
			// LabelLeng
			// 
			LabelLeng.AutoSize = true;
			LabelLeng.Location = new System.Drawing.Point(6, 120);
			LabelLeng.Name = "LabelLeng";
			LabelLeng.TabIndex = 5;
			LabelLeng.Text = "CM - CR (m):";
			// 
			// ListBox1
			// 
			ListBox1.FormattingEnabled = true;
			ListBox1.Location = new System.Drawing.Point(6, 140);
			ListBox1.Name = "ListBox1";
			ListBox1.Size = new System.Drawing.Size(198, 108);
			ListBox1.TabIndex = 6;
			// 
			// RadPictureBox1
			// 
			RadPictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
			RadPictureBox1.Location = new System.Drawing.Point(6, 256);
			RadPictureBox1.Name = "RadPictureBox1";
			RadPictureBox1.Size = new System.Drawing.Size(48, 48);
			RadPictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			RadPictureBox1.TabIndex = 7;
			RadPictureBox1.TabStop = false;
			// 
			// RadScrollablePanel1
			// 
			RadScrollablePanel1.Controls.Add(RadChartView1);
			RadScrollablePanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			RadScrollablePanel1.Location = new System.Drawing.Point(210, 0);
			RadScrollablePanel1.Name = "RadScrollablePanel1";
			RadScrollablePanel1.Size = new System.Drawing.Size(430, 420);
			RadScrollablePanel1.TabIndex = 1;
			// 
			// RadChartView1
			// 
			RadChartView1.Dock = System.Windows.Forms.DockStyle.Fill;
			RadChartView1.Location = new System.Drawing.Point(0, 0);
			RadChartView1.Name = "RadChartView1";
			RadChartView1.Size = new System.Drawing.Size(430, 420);
			RadChartView1.TabIndex = 0;
			// 
			// CMCRpanel
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(RadScrollablePanel1);
			Controls.Add(Panel1);
			Name = "CMCRpanel";
			Size = new System.Drawing.Size(640, 420);
			Panel1.ResumeLayout(false);
			Panel1.PerformLayout();
			RadScrollablePanel1.ResumeLayout(false);
			ResumeLayout(false);
		}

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
