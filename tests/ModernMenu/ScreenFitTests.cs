using LanleVan.ModernMenu.Ui;
using Xunit;

namespace Tests.ModernMenu
{
    public class ScreenFitTests
    {
        [Fact]
        public void ScaleOnlyShrinksAndStopsAtTheFloor()
        {
            // 800 wide less two gaps of 8 over a card 1000 wide.
            Assert.Equal(0.784, ScreenFit.ScaleFor(1000, 100, 800, 1000), 6);
            // The tighter axis wins.
            Assert.Equal(0.5, ScreenFit.ScaleFor(100, 1016, 800, 524, 0.9), 6);
            Assert.Equal(1.0, ScreenFit.ScaleFor(300, 200, 800, 600));
            Assert.Equal(1.0, ScreenFit.ScaleFor(5000, 0, double.PositiveInfinity, 600));
            Assert.Equal(ScreenFit.MinScale, ScreenFit.ScaleFor(1000, 100, 10, 1000));
            // A unit ratio below 1 lowers the floor; one of 1 or more leaves it.
            Assert.Equal(ScreenFit.MinScale * 0.8, ScreenFit.ScaleFor(1000, 100, 10, 1000, 0.8), 9);
            Assert.Equal(ScreenFit.MinScale, ScreenFit.ScaleFor(1000, 100, 10, 1000, 1.25));
        }

        [Fact]
        public void LeftKeepsTheVisibleCornersInsideTheWorkArea()
        {
            Assert.Equal(210, ScreenFit.LeftFor(500, 300, 10, 0, 1000));
            // Pushed right until the visible left corner touches the work area.
            Assert.Equal(-10, ScreenFit.LeftFor(100, 300, 10, 0, 1000));
            // Pulled left until the visible right corner touches it.
            Assert.Equal(710, ScreenFit.LeftFor(1200, 300, 10, 0, 1000));
            // Too wide for the work area: the right corner wins.
            Assert.Equal(-290, ScreenFit.LeftFor(500, 1300, 10, 0, 1000));
            Assert.Equal(976, ScreenFit.WindowRoom(1000, 12));
        }
    }
}
