/*
 * Checks BoardDataSet's geometry and lookups on a small board built by hand: how Normalize
 * mirrors, turns and outlines it, the bounds GetBoardviewDimensions gives, finding pins and parts
 * by coordinate, and adding nets by name. Most tests build the board with Board, change it, then
 * read pins back by row index: rows keep the order they were added in, so index 0 is the part's
 * pin and index 1 is the nail.
 */
using System.Data;
using System.Drawing;
using BoardViewer;
using Xunit;

namespace BoardViewer.Tests
{
    public class BoardDataSetTests
    {
        // A board 100 wide and 40 high at (10, 20), with a top pin of part P1 at (20, 30) and
        // a bottom nail at (90, 50).
        private static BoardDataSet Board(int width = 100, int height = 40)
        {
            var data = new BoardDataSet();
            data.Contour.AddContourRow(10, 20, 0);
            data.Contour.AddContourRow(10 + width, 20 + height, 0);

            var part = data.Parts.NewPartsRow();
            part.Name = "P1";
            part.OnTop = true;
            data.Parts.AddPartsRow(part);

            var pin = data.Pins.NewPinsRow();
            pin.PartId = part.Id;
            pin.X = 20;
            pin.Y = 30;
            pin.OnTop = true;
            data.Pins.AddPinsRow(pin);

            var nail = data.Pins.NewPinsRow();
            nail.IsNail = true;
            nail.X = 90;
            nail.Y = 50;
            data.Pins.AddPinsRow(nail);
            return data;
        }

        private static BoardDataSet.PinsRow Pin(BoardDataSet data, int index) => (BoardDataSet.PinsRow)data.Pins.Rows[index];

        private static Point At(BoardDataSet data, int index) => new Point(Pin(data, index).X, Pin(data, index).Y);

        [Theory]
        [InlineData(BoardDataSet.NormalizeRules.Direct.Horizontal, 100, 30)]
        [InlineData(BoardDataSet.NormalizeRules.Direct.Vertical, 20, 50)]
        [InlineData(BoardDataSet.NormalizeRules.Direct.Both, 100, 50)]
        public void NormalizeMirrorsOnlyTheNamedSideAboutTheBoardsCentre(BoardDataSet.NormalizeRules.Direct direct, int x, int y)
        {
            var data = Board();

            // The board's centre is (60, 40). Horizontal takes x 20 to 120 - 20 = 100, and
            // Vertical takes y 30 to 80 - 30 = 50. The bottom nail stays where it is although
            // InvertBottomDirect is set, because InvertBottomSide is left false.
            data.Normalize(new BoardDataSet.NormalizeRules { InvertTopSide = true, InvertTopDirect = direct, InvertBottomDirect = direct });

            Assert.Equal(new Point(x, y), At(data, 0));
            Assert.Equal(new Point(90, 50), At(data, 1));
        }

        [Fact]
        public void NormalizeTurnsATallBoardAQuarterTurnOnlyWhenAsked()
        {
            var kept = Board(40, 100);
            kept.Normalize(new BoardDataSet.NormalizeRules());
            Assert.Equal(new Point(20, 30), At(kept, 0));

            var data = Board(40, 100);
            // The tall board spans (10, 20) to (110 - 60, 120), that is (50, 120), with its centre
            // at (30, 70). The turn takes an offset (dx, dy) from the centre to (dy, -dx), so the
            // pin's (-10, -40) becomes (-40, 10), which gives (-10, 80). The corners end up
            // spanning x -20 to 80 and y 50 to 90.
            data.Normalize(new BoardDataSet.NormalizeRules { AutoDetectRotation = true });

            var sizes = data.GetBoardviewDimensions(false);
            Assert.Equal((-20, 50, 100, 40), (sizes.MinX, sizes.MinY, sizes.Width, sizes.Height));
            Assert.Equal(new Point(-10, 80), At(data, 0));
        }

        [Fact]
        public void NormalizeOutlinesOnlyThePartsThatHavePins()
        {
            var data = Board();
            var empty = data.Parts.NewPartsRow();
            empty.Name = "P2";
            data.Parts.AddPartsRow(empty);

            data.Normalize(new BoardDataSet.NormalizeRules());

            var r = Config.PinRadius;
            // The part with a pin gets a square 2 * PinRadius wide around it, listed clockwise
            // from the top-left corner. The part with no pins keeps a null Path.
            Assert.Equal(new[] { new PointF(20 - r, 30 - r), new PointF(20 + r, 30 - r), new PointF(20 + r, 30 + r), new PointF(20 - r, 30 + r) }, (PointF[])data.Parts[0].Path);
            Assert.True(empty.IsNull("Path"));
        }

        [Fact]
        public void DimensionsTakeThePinsWhenTheBoardHasNoOutline()
        {
            var data = Board();
            data.Contour.Clear();

            var sizes = data.GetBoardviewDimensions(false);

            // Without contour rows the bounds come from the pin and the nail: (20, 30) to (90,
            // 50), so 70 wide and 20 high.
            Assert.Equal((20, 30, 70, 20), (sizes.MinX, sizes.MinY, sizes.Width, sizes.Height));
        }

        [Fact]
        public void PinAndPartAreFoundOnlyOnTheirSideAndWithinReach()
        {
            var data = Board();
            data.Normalize(new BoardDataSet.NormalizeRules());
            var reach = Config.PinRadius;

            Assert.Same(Pin(data, 0), data.GetPinByCoord(20 + reach, 30, true));
            // When nothing matches, the lookup gives a detached row, not null. A point exactly
            // PinRadius away still finds the pin.
            Assert.Equal(DataRowState.Detached, data.GetPinByCoord(20 + reach + 1, 30, true).RowState);
            Assert.Equal(DataRowState.Detached, data.GetPinByCoord(20, 30, false).RowState);
            // The nail's OnTop is never set, and it is found on the bottom side.
            Assert.Same(Pin(data, 1), data.GetPinByCoord(90, 50, false));

            // The corner of the outline that Normalize made still counts as a hit on the part.
            Assert.Same(data.Parts[0], data.GetPartByCoord(20 - reach, 30 + reach, true));
            Assert.Equal(DataRowState.Detached, data.GetPartByCoord(20, 30 + reach + 1, true).RowState);
            Assert.Equal(DataRowState.Detached, data.GetPartByCoord(20, 30, false).RowState);
        }

        [Fact]
        public void TheNearestOfTwoPinsInReachIsFound()
        {
            var data = Board();
            var near = data.Pins.NewPinsRow();
            near.X = 24;
            near.Y = 30;
            near.OnTop = true;
            data.Pins.AddPinsRow(near);

            // No Normalize runs here. At x 23 the new pin is 1 away and P1's pin is 3 away, and
            // the nearer one is returned.
            Assert.Same(near, data.GetPinByCoord(23, 30, true));
        }

        [Fact]
        public void AnUnknownNetIsAddedUnderTheNextFreeIdOnlyWhenAsked()
        {
            var data = new BoardDataSet();
            data.Nets.AddNetsRow(12, "GND");

            // A missing name gives 0 unless adding is asked for. The added net takes 13, one past
            // the only id, 12, and later lookups find it without adding.
            Assert.Equal(0, data.GetNetIdByName("VCC", false));
            Assert.Equal(12, data.GetNetIdByName("GND", true));
            Assert.Equal(13, data.GetNetIdByName("VCC", true));
            Assert.Equal(13, data.GetNetIdByName("VCC", false));
        }
    }
}
