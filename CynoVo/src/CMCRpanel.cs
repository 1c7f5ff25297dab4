/*
 * Shows one story's rounded centers of mass and rigidity in labels, lists the CM–CR distance for
 * each diaphragm on that story, and draws a horizontal clustered bar chart of those distances for
 * every row passed in. FillChart reads the story back out of LabelStory, which FillRadPage writes,
 * so FillRadPage must run first for the current story's bars to be marked. Clicks on the picture
 * box are forwarded as ImageClickedEvent through the handler attached in the designer's
 * RadPictureBox1 property setter.
 */
using System;
using System.Linq;

namespace CynoVo
{

	public partial class CMCRpanel : System.Windows.Forms.UserControl
	{

		public CMCRpanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Raised by RadPictureBox1_Click with the picture box as sender and the original click
		/// arguments.
		/// </summary>
		public event ImageClickedEventEventHandler ImageClickedEvent;
		public delegate void ImageClickedEventEventHandler(object sender, System.EventArgs e);
		/// <summary>
		/// The labels round to 2 decimals, while the list rounds to 3. For example, CM (3, 4) and
		/// CR (0, 0) give sqrt(9 + 16), which is listed as "Distance (D1) = 5 m ".
		/// </summary>
		public void FillRadPage(Dalnoro.BLL.CentersofMassandRigidity.CentersofMassandRigidityTable dt, System.Collections.Generic.List<Dalnoro.BLL.CentersofMassandRigidity.CentersofMassandRigidityTable> centersofMassandRigidityTables)
		{
			LabelStory.Text = "Story: " + dt.Story;
			LabelCMx.Text = "CMx = " + (MyDoubles.Round(dt.XCM, 2));
			LabelCMy.Text = "CMy = " + (MyDoubles.Round(dt.YCM, 2));
			LabelCRx.Text = "CRx = " + (MyDoubles.Round(dt.XCR, 2));
			LabelCRy.Text = "CRy = " + (MyDoubles.Round(dt.YCR, 2));
            ListBox1.Items.Clear();
            // The grouping key contains the row itself, so every row lands in exactly one group
            // and the nested loops visit each row once. The story check below is what restricts
            // the output.
            foreach (var grp in centersofMassandRigidityTables.GroupBy(x => Tuple.Create(x.Story, x)))
            {
                foreach (var dtr in grp)
                {
                    // This is an ordinal, case-sensitive comparison; a row with a null Story
                    // matches only when dt.Story is also null.
                    if (!string.Equals(dtr.Story, dt.Story)) continue;

                    var dist = MyDoubles.Round(Math.Sqrt(Math.Pow(dtr.XCM - dtr.XCR, 2) + Math.Pow(dtr.YCM - dtr.YCR, 2)), 3);
                    ListBox1.Items.Add("Distance (" + dtr.Diaphragm + ") = " + (dist) + " m ");
                }
            }
        }

		/// <summary>
		/// Each row becomes its own BarSeries holding a single point, whose category is the row's
		/// story and whose value is its CM–CR distance rounded to 2 decimals.
		/// </summary>
		public void FillChart(System.Collections.Generic.List<Dalnoro.BLL.CentersofMassandRigidity.CentersofMassandRigidityTable> mylist)
		{
			RadChartView1.Axes.Clear();
			RadChartView1.Series.Clear();
			RadChartView1.Area.View.Palette = Telerik.WinControls.UI.KnownPalette.Natural;
			Telerik.WinControls.UI.CartesianArea cartesianArea = RadChartView1.GetArea<Telerik.WinControls.UI.CartesianArea>();
			cartesianArea.ShowGrid = true;
			Telerik.WinControls.UI.LinearAxis verticalAxis = new Telerik.WinControls.UI.LinearAxis();
			verticalAxis.AxisType = Telerik.Charting.AxisType.Second;
			Telerik.WinControls.UI.CategoricalAxis categoryAxis = new Telerik.WinControls.UI.CategoricalAxis();
			RadChartView1.ShowTrackBall = true;
			RadChartView1.ShowSmartLabels = true;
			RadChartView1.ShowPanZoom = true;
			RadChartView1.ShowTitle = true;
			
			var series2 = new System.Collections.Generic.List<Telerik.WinControls.UI.BarSeries>();
            // The list is copied before reversing, so the caller's list keeps its order.
            var reversedRows = mylist.ToList();
            reversedRows.Reverse();
			foreach (var diap in reversedRows)
			{
				Telerik.WinControls.UI.BarSeries series = new Telerik.WinControls.UI.BarSeries("فاصله مرکز جرم و سختی", "طبقه");
				series.Name = "Diaphragm: " + diap.Diaphragm + " - Distance: ";
				series.HorizontalAxis = categoryAxis;
				series.VerticalAxis = verticalAxis;
				series.VerticalAxis.Title = "(m) فاصله مرکز جرم و سختی";
				series.DataPoints.Add(new Telerik.Charting.CategoricalDataPoint(MyDoubles.Round(Math.Sqrt(Math.Pow((diap.XCM )- diap.XCR, 2) + Math.Pow((diap.YCM ) - diap.YCR, 2)), 2), diap.Story));
				series2.Add(series);
			}

			var story = Dalnoro.BLL.GetListOfStories.Read();
			story.Reverse();

            // Series are ordered by the position of their story in the reversed story list; a
            // story not found there gets index -1 and sorts first. OrderBy is stable, so series
            // with equal stories keep their reversed input order.
            var series3 = series2.OrderBy(s => story.Select(a => a.storyName).ToList().IndexOf(((Telerik.Charting.CategoricalDataPoint)s.DataPoints[0]).Category?.ToString())).ToList();

            foreach (var item in series3)
			{
				// Applying axis on two or more CategoricalSeries
				RadChartView1.Series.Add(item);
				// Takes the text after the first colon of "Story: X"; before FillRadPage runs this
				// is empty, so no bar is treated as current.
				var label = LabelStory.Text.Split(':')[1];
				var isCurrentStorey = label.Trim() == ((Telerik.Charting.CategoricalDataPoint)item.DataPoints[0]).Category.ToString().Trim();
				// Bars of the current story get a single border of width 0. Other stories get
				// outer and inner borders 1% of the chart height wide, e.g. 4 px at a height of
				// 400.
				if (isCurrentStorey == false)
					item.Children[0].BorderBoxStyle = Telerik.WinControls.BorderBoxStyle.OuterInnerBorders;
				if (isCurrentStorey == true)
					item.Children[0].BorderBoxStyle = Telerik.WinControls.BorderBoxStyle.SingleBorder;

				foreach (Telerik.WinControls.UI.DataPointElement child in item.Children)
				{
					if (isCurrentStorey == false)
						child.BorderWidth = (float)(RadChartView1.Height * 0.01);
					if (isCurrentStorey == true)
						child.BorderWidth = 0;
				}
			}


			// Cluster places series that share a story side by side instead of stacking them.
			Telerik.Charting.ChartSeriesCombineMode combine = Telerik.Charting.ChartSeriesCombineMode.Cluster;
			for (int i = 0; i <= RadChartView1.Series.Count - 1; i++)
			{
				RadChartView1.GetSeries<Telerik.WinControls.UI.BarSeries>(i).CombineMode = combine;
			}
			cartesianArea.Orientation = System.Windows.Forms.Orientation.Horizontal;
			Telerik.WinControls.UI.CartesianGrid grid = (cartesianArea.GetGrid<Telerik.WinControls.UI.CartesianGrid>());
			grid.DrawVerticalStripes = true;
			grid.DrawHorizontalStripes = false;
			RadChartView1.ShowSmartLabels = true;
			RadChartView1.ShowPanZoom = true;
			RadChartView1.ShowTitle = true;
		}

		/// <summary>
		/// Repeats the closing settings of FillChart for whatever series the chart currently holds.
		/// </summary>
		private void PostSet(Telerik.WinControls.UI.CartesianArea cartesianArea)
		{
			Telerik.Charting.ChartSeriesCombineMode combine = Telerik.Charting.ChartSeriesCombineMode.Cluster;
			for (int i = 0; i <= RadChartView1.Series.Count - 1; i++)
			{
				RadChartView1.GetSeries<Telerik.WinControls.UI.BarSeries>(i).CombineMode = combine;
			}
			cartesianArea.Orientation = System.Windows.Forms.Orientation.Horizontal;
			Telerik.WinControls.UI.CartesianGrid grid = (cartesianArea.GetGrid<Telerik.WinControls.UI.CartesianGrid>());
			grid.DrawVerticalStripes = true;
			grid.DrawHorizontalStripes = false;
			RadChartView1.ShowSmartLabels = true;
			RadChartView1.ShowPanZoom = true;
			RadChartView1.ShowTitle = true;
		}

		/// <summary>
		/// The area is returned through ref so the caller receives the chart's current Cartesian
		/// area.
		/// </summary>
		private void PreSet(Telerik.WinControls.UI.LinearAxis verticalAxis, ref Telerik.WinControls.UI.CartesianArea cartesianArea)
		{
			RadChartView1.Axes.Clear();
			RadChartView1.Area.View.Palette = Telerik.WinControls.UI.KnownPalette.Natural;
			cartesianArea = RadChartView1.GetArea<Telerik.WinControls.UI.CartesianArea>();
			cartesianArea.ShowGrid = true;
			verticalAxis.AxisType = Telerik.Charting.AxisType.Second;
			RadChartView1.ShowTrackBall = true;
			RadChartView1.ShowSmartLabels = true;
			RadChartView1.ShowPanZoom = true;
			RadChartView1.ShowTitle = true;
		}

        private void RadPictureBox1_Click(object sender, EventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            ImageClickedEvent?.Invoke(sender, e);
        }
    }
}
