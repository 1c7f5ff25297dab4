/*
 * Builds CMCRpanel directly and checks three things: the storey labels and distance list that
 * FillRadPage writes, the bars that FillChart adds to the chart and how it marks the current
 * storey, and that a click on the picture raises ImageClickedEvent. The fixed rows give simple
 * distances: Story2 D1 from CM (3,4) to CR (0,0) is 5, Story2 D2 from (1,1) to (1,2) is 1, and
 * Story1 D1 from (2.456,1) to (1,1) is 1.456.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.Charting;
using Xunit;
using Row = Dalnoro.BLL.CentersofMassandRigidity.CentersofMassandRigidityTable;

namespace Tests.Cyno
{
    // FillChart reads Dalnoro.BLL.CurrentModel, which the start's tests set too.
    [Collection("update settings")]
    public class CMCRpanelTests
    {
        private static readonly List<Row> Rows = new List<Row>
        {
            new Row { Story = "Story2", Diaphragm = "D1", XCM = 3, YCM = 4, XCR = 0, YCR = 0 },
            new Row { Story = "Story2", Diaphragm = "D2", XCM = 1, YCM = 1, XCR = 1, YCR = 2 },
            new Row { Story = "Story1", Diaphragm = "D1", XCM = 2.456, YCM = 1, XCR = 1, YCR = 1 },
        };

        /// <summary>
        /// Single throws when no control, or more than one, has the name, so renaming or
        /// duplicating a designer control fails the test here.
        /// </summary>
        private static T Find<T>(Control c, string name) where T : Control => (T)c.Controls.Find(name, true).Single();

        [Fact]
        public void FillRadPageShowsTheStoreyAndItsDistances()
        {
            var panel = new global::CynoVo.CMCRpanel();
            panel.FillRadPage(Rows[2], Rows);
            Assert.Equal("Story: Story1", Find<Label>(panel, "LabelStory").Text);
            // An XCM of 2.456 is shown rounded to two decimals, while the distance on the next
            // line keeps 1.456.
            Assert.Equal("CMx = 2.46", Find<Label>(panel, "LabelCMx").Text);
            Assert.Equal("CRy = 1", Find<Label>(panel, "LabelCRy").Text);
            Assert.Equal(new[] { "Distance (D1) = 1.456 m " }, Find<ListBox>(panel, "ListBox1").Items.Cast<string>());

            // Choosing a Story2 row lists every Story2 diaphragm (D1 at 5 and D2 at 1), which
            // shows the list covers the row's whole storey and not just the one row.
            panel.FillRadPage(Rows[0], Rows);
            Assert.Equal(new[] { "Distance (D1) = 5 m ", "Distance (D2) = 1 m " }, Find<ListBox>(panel, "ListBox1").Items.Cast<string>());
        }

        [Fact]
        public void FillChartDrawsOneBarPerRowBottomStoreyFirstAndMarksTheCurrentStorey()
        {
            string file = Path.GetTempFileName();
            // Lists the storeys bottom to top, which gives the order the chart is expected to
            // follow.
            File.WriteAllText(file, "{ \"units\": \"kN_m_C\", \"stories\": [ {\"name\": \"Story1\", \"height\": 3},"
                + " {\"name\": \"Story2\", \"height\": 3}, {\"name\": \"Story3\", \"height\": 3} ] }");
            var model = new ETABSv1.SapModelFile();
            Assert.Equal(0, model.File.OpenFile(file));
            Dalnoro.BLL.CurrentModel.SapModel = model;
            var rows = new List<Row> { new Row { Story = "Story3", Diaphragm = "D1", XCM = 1, YCM = 1, XCR = 1, YCR = 3.5 } };
            rows.AddRange(Rows);

            var panel = new global::CynoVo.CMCRpanel();
            var chart = Find<RadChartView>(panel, "RadChartView1");
            panel.FillRadPage(Rows[0], rows);
            // Calling FillChart a second time has to replace the bars rather than add to them,
            // which the Single on each series checks below.
            panel.FillChart(rows);
            panel.FillChart(rows);

            var points = chart.Series.Select(s => (CategoricalDataPoint)s.DataPoints.Single()).ToList();
            Assert.Equal(new[] { "Story1", "Story2", "Story2", "Story3" }, points.Select(p => p.Category));
            // Story3's row gives 2.5, from CM (1,1) to CR (1,3.5). Story1's 1.456 becomes 1.46.
            Assert.Equal(new[] { 1.46, 1, 5, 2.5 }, points.Select(p => p.Value));
            foreach (var series in chart.Series)
            {
                bool current = (string)((CategoricalDataPoint)series.DataPoints[0]).Category == "Story2";
                // Story2 is current because FillRadPage was last given a Story2 row. Its bars get
                // a single border of width 0, and every other bar gets a border one hundredth of
                // the chart's height wide.
                Assert.Equal(current ? BorderBoxStyle.SingleBorder : BorderBoxStyle.OuterInnerBorders, series.Children[0].BorderBoxStyle);
                Assert.Equal(current ? 0f : (float)(chart.Height * 0.01), series.Children[0].BorderWidth);
            }
            File.Delete(file);
        }

        [Fact]
        public void PictureClickRaisesImageClicked()
        {
            var panel = new global::CynoVo.CMCRpanel();
            object sender = null;
            panel.ImageClickedEvent += (s, e) => sender = s;
            var picture = Find<RadPictureBox>(panel, "RadPictureBox1");
            LoadBoxTests.Raise(picture, "OnClick", EventArgs.Empty);
            // The sender must be the picture box itself, not the panel.
            Assert.Same(picture, sender);
        }
    }
}
