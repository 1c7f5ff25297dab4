using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;
using Row = Dalnoro.BLL.CentersofMassandRigidity.CentersofMassandRigidityTable;

namespace Tests.Cyno
{
    [Collection("WinForms")]
    public class CMCRpanelTests
    {
        private static readonly List<Row> Rows = new List<Row>
        {
            new Row { Story = "Story2", Diaphragm = "D1", XCM = 3, YCM = 4, XCR = 0, YCR = 0 },
            new Row { Story = "Story2", Diaphragm = "D2", XCM = 1, YCM = 1, XCR = 1, YCR = 2 },
            new Row { Story = "Story1", Diaphragm = "D1", XCM = 2.345, YCM = 1, XCR = 1, YCR = 1 },
        };

        private static T Find<T>(Control c, string name) where T : Control => (T)c.Controls.Find(name, true).Single();

        [Fact]
        public void FillRadPageShowsTheStoreyAndItsDistances()
        {
            var panel = new global::CynoVo.CMCRpanel();
            panel.FillRadPage(Rows[2], Rows);
            Assert.Equal("Story: Story1", Find<Label>(panel, "LabelStory").Text);
            Assert.Equal("CMx = 2.35", Find<Label>(panel, "LabelCMx").Text);
            Assert.Equal("CRy = 1", Find<Label>(panel, "LabelCRy").Text);
            Assert.Equal(new[] { "Distance (D1) = 1.345 m " }, Find<ListBox>(panel, "ListBox1").Items.Cast<string>());

            panel.FillRadPage(Rows[0], Rows);
            Assert.Equal(new[] { "Distance (D1) = 5 m ", "Distance (D2) = 1 m " }, Find<ListBox>(panel, "ListBox1").Items.Cast<string>());
        }

        [Fact]
        public void PictureClickRaisesImageClicked()
        {
            var panel = new global::CynoVo.CMCRpanel();
            object sender = null;
            panel.ImageClickedEvent += (s, e) => sender = s;
            var picture = Find<RadPictureBox>(panel, "RadPictureBox1");
            LoadBoxTests.Raise(picture, "OnClick", EventArgs.Empty);
            Assert.Same(picture, sender);
        }
    }
}
