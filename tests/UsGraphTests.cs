/*
 * Checks UsGraph by reading its pixels in two ways: Painted renders the control through
 * DrawToBitmap, so the grid and the drawing appear together, while Saved reads back what SaveImage
 * writes to a temporary file. Count and Near tally the pixels that match a colour test inside a
 * rectangle. The tests compare those tallies at screen positions worked out from the mapping
 * below.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Graph;
using Xunit;

namespace Graph.Tests
{
    // Each test builds a 200 x 200 UsGraph on the default bounds -10..10, so one data unit is
    // 10 pixels and data (x, y) lies at screen (100 + 10x, 100 - 10y).
    public class UsGraphTests
    {
        /// <summary>
        /// The grid is red so the Red and Blue tests can tell it apart from blue drawing.
        /// </summary>
        static UsGraph NewGraph()
        {
            UsGraph g = new UsGraph();
            g.BackColor = Color.White;
            g.GridColor = Color.Red;
            g.Size = new Size(200, 200);
            return g;
        }

        static Bitmap Painted(UsGraph g)
        {
            Bitmap b = new Bitmap(g.Width, g.Height);
            g.DrawToBitmap(b, new Rectangle(0, 0, g.Width, g.Height));
            return b;
        }

        /// <summary>
        /// new Bitmap(b) makes an in-memory copy of the pixels, so the returned image does not
        /// depend on the file that is then deleted.
        /// </summary>
        static Bitmap Saved(UsGraph g)
        {
            string file = Path.GetTempFileName();
            g.SaveImage(file);
            using (Bitmap b = new Bitmap(file))
            {
                Bitmap copy = new Bitmap(b);
                File.Delete(file);
                return copy;
            }
        }

        static int Count(Bitmap b, Rectangle r, Func<Color, bool> match)
        {
            int n = 0;
            // The rectangle is clipped to the bitmap, so a rectangle that reaches past an edge
            // counts only the pixels inside. Near at x = 0 starts at x = -1 and scans columns 0
            // and 1.
            for (int y = Math.Max(r.Top, 0); y < Math.Min(r.Bottom, b.Height); y++)
                for (int x = Math.Max(r.Left, 0); x < Math.Min(r.Right, b.Width); x++)
                    if (match(b.GetPixel(x, y))) n++;
            return n;
        }

        // Any pixel within one pixel of (x, y) that matches.
        static bool Near(Bitmap b, int x, int y, Func<Color, bool> match)
        {
            return Count(b, new Rectangle(x - 1, y - 1, 3, 3), match) > 0;
        }

        /// <summary>
        /// Ink accepts any pixel that is not fully transparent, so on a saved image it finds
        /// anything drawn at all.
        /// </summary>
        static bool Ink(Color c) { return c.A > 0; }
        /// <summary>
        /// Thresholds rather than exact equality let pixels close to pure red or pure blue match.
        /// </summary>
        static bool Red(Color c) { return c.A > 0 && c.R > 200 && c.G < 160 && c.B < 160; }
        static bool Blue(Color c) { return c.A > 0 && c.B > 200 && c.R < 160 && c.G < 160; }

        static readonly Rectangle All = new Rectangle(0, 0, 200, 200);

        [Fact]
        public void Grid_EveryPropertyChangeRedrawsTheGrid()
        {
            UsGraph g = NewGraph();
            // Each change is compared with the image left by the one before it, so every entry
            // must change something visible relative to the previous state.
            Action[] changes =
            {
                () => g.GridColor = Color.Blue,
                () => g.XTick = 2,
                () => g.YTick = 2,
                () => g.XMin = -20,
                () => g.XMax = 20,
                () => g.YMin = -20,
                () => g.YMax = 20,
                () => g.BackColor = Color.Yellow,
                () => g.Style = UsGraph.GridStyle.YBased,
            };
            int[] before = Pixels(Painted(g));
            for (int i = 0; i < changes.Length; i++)
            {
                changes[i]();
                int[] after = Pixels(Painted(g));
                Assert.False(before.SequenceEqual(after), "change " + i + " left the grid as it was");
                before = after;
            }
            g.Style = UsGraph.GridStyle.None;
            // With no grid style, every one of the 40,000 pixels shows only the yellow background.
            Assert.Equal(200 * 200, Count(Painted(g), All, c => c.ToArgb() == Color.Yellow.ToArgb()));
        }

        static int[] Pixels(Bitmap b)
        {
            // Flattens the image row by row into ARGB values, so index i is pixel (i % Width, i /
            // Width). For example, i = 201 is (1, 1) on a 200-wide image.
            return Enumerable.Range(0, b.Width * b.Height).Select(i => b.GetPixel(i % b.Width, i / b.Width).ToArgb()).ToArray();
        }

        [Fact]
        public void Grid_StylesSpaceAndDashTheirLines()
        {
            UsGraph g = NewGraph();
            g.XTick = 5;
            // Independent: vertical lines every XTick, horizontal lines every YTick, dotted.
            Bitmap b = Painted(g);
            // With XTick 5 there is a vertical line at x = -5, which is column 100 - 50 = 50, and
            // none at x = -9, column 10. Row 90 is data y = 1.
            Assert.True(Count(b, new Rectangle(50, 0, 1, 200), Red) > 0);
            Assert.Equal(0, Count(b, new Rectangle(10, 0, 1, 200), Red));
            // A dotted row inks at least one pixel but no more than half of the 200.
            Assert.InRange(Count(b, new Rectangle(0, 90, 200, 1), Red), 1, 100);
            // XBased: horizontal lines every XTick too.
            g.Style = UsGraph.GridStyle.XBased;
            b = Painted(g);
            Assert.Equal(0, Count(b, new Rectangle(0, 90, 200, 1), Red));
            // Row 50 is data y = 5, a multiple of XTick.
            Assert.True(Count(b, new Rectangle(0, 50, 200, 1), Red) > 0);
            // YBased: both directions every YTick, solid.
            g.Style = UsGraph.GridStyle.YBased;
            b = Painted(g);
            // Solid lines ink all 200 pixels of row 90 and column 10.
            Assert.Equal(200, Count(b, new Rectangle(0, 90, 200, 1), Red));
            Assert.Equal(200, Count(b, new Rectangle(10, 0, 1, 200), Red));
            // Independent with more than two data units a pixel across: the dots still lie on the rows.
            g.Style = UsGraph.GridStyle.Independent;
            // 600 data units over 200 pixels is 3 units a pixel.
            g.XMin = -300;
            g.XMax = 300;
            b = Painted(g);
            Assert.InRange(Count(b, new Rectangle(0, 90, 200, 1), Red), 1, 199);
        }

        [Fact]
        public void Transform_MapsDataToScreenWithYUp()
        {
            UsGraph g = new UsGraph();
            RectangleF data = new RectangleF(-10, -10, 20, 20), screen = new RectangleF(0, 0, 200, 200);
            Assert.Equal(new PointF(100, 100), g.Transform(data, screen, new PointF(0, 0)));
            // Data (0, -10) lands at 100 - 10 * (-10) = 200, the bottom edge.
            Assert.Equal(new PointF(100, 200), g.Transform(data, screen, new PointF(0, -10)));
            Assert.Equal(new PointF(200, 0), g.Transform(data, screen, new PointF(10, 10)));
        }

        [Fact]
        public void Line_DrawsBetweenDataPoints()
        {
            UsGraph g = NewGraph();
            g.Line(new PointF(-5, -5), new PointF(5, 5), Color.Blue);
            Bitmap b = Saved(g);
            // The line runs from screen (50, 150) to (150, 50), and (75, 125) and (125, 75) lie on
            // it. Columns 0 to 39 are left of its start.
            Assert.True(Near(b, 75, 125, Blue));
            Assert.True(Near(b, 125, 75, Blue));
            Assert.Equal(0, Count(b, new Rectangle(0, 0, 40, 200), Ink));
        }

        [Fact]
        public void Lines_DrawsTheOpenPolylineInForeColor()
        {
            UsGraph g = NewGraph();
            g.ForeColor = Color.Blue;
            g.Lines(new[] { new PointF(-5, -5), new PointF(0, 5), new PointF(5, -5) });
            Bitmap b = Saved(g);
            // The points map to (50, 150), (100, 50) and (150, 150). (75, 100) and (125, 100) are
            // the midpoints of the two segments.
            Assert.True(Near(b, 75, 100, Blue));
            Assert.True(Near(b, 125, 100, Blue));
            // No segment closes it from the last point back to the first.
            Assert.False(Near(b, 100, 150, Ink));
        }

        [Fact]
        public void Axis_DrawsADashedLine()
        {
            UsGraph g = NewGraph();
            g.Axis(new PointF(-10, 0), new PointF(10, 0), Color.Blue);
            Bitmap b = Saved(g);
            // A solid line would ink every column of the rows around y = 0.
            Assert.InRange(Count(b, new Rectangle(0, 99, 200, 3), Blue), 50, 199);
        }

        [Fact]
        public void Legend_DrawsTextAtTheDataPoint()
        {
            UsGraph g = NewGraph();
            using (Font f = new Font(FontFamily.GenericSansSerif, 12))
                g.Legend("W", f, Brushes.Blue, new PointF(0, 0));
            Bitmap b = Saved(g);
            // (0, 0) maps to (100, 100), and the text is expected to extend right and down from
            // there, with nothing in the left half.
            Assert.True(Count(b, new Rectangle(100, 100, 30, 30), Blue) > 0);
            Assert.Equal(0, Count(b, new Rectangle(0, 0, 100, 200), Ink));
        }

        [Fact]
        public void Clear_EmptiesTheDrawingButKeepsTheGrid()
        {
            UsGraph g = NewGraph();
            g.Line(new PointF(-5, -5), new PointF(5, 5), Color.Blue);
            g.Clear();
            // The saved drawing layer holds no ink at all once cleared.
            Assert.Equal(0, Count(Saved(g), All, Ink));
            Assert.True(Count(Painted(g), All, Red) > 0);
        }

        [Fact]
        public void SaveImage_SavesOnlyTheDrawingLayerAtTheControlSize()
        {
            UsGraph g = NewGraph();
            g.Line(new PointF(-5, -5), new PointF(5, 5), Color.Blue);
            Bitmap b = Saved(g);
            Assert.Equal(new Size(200, 200), b.Size);
            // The grid's line at x = -10 and the white background are not in the file.
            Assert.Equal(0, Count(b, new Rectangle(0, 0, 2, 200), Ink));
        }

        [Fact]
        public void SetBounds_ChangesWhereLaterDrawingLands()
        {
            UsGraph g = NewGraph();
            // Horizontally 20 units span 200 pixels, 10 a unit. Vertically 40 units span 200
            // pixels, 5 a unit.
            g.SetHorizontalBounds(0, 20);
            g.SetVerticalBounds(0, 40);
            g.Line(new PointF(10, 20), new PointF(20, 40), Color.Blue);
            Bitmap b = Saved(g);
            // (10, 20) maps to x = 10 * 10 = 100 and y = 200 - 20 * 5 = 100. (20, 40) maps to
            // (200, 0), so (150, 50) is the midpoint.
            Assert.True(Near(b, 100, 100, Blue));
            Assert.True(Near(b, 150, 50, Blue));
            Assert.Equal(0, Count(b, new Rectangle(0, 0, 90, 200), Ink));
        }

        [Fact]
        public void Paint_GridAndDrawingFollowAResize()
        {
            // NewGraph sets its properties at the default size, then enlarges it, as designer code does.
            UsGraph g = NewGraph();
            // Minimised and restored: a zero size on the way.
            g.Size = Size.Empty;
            // The grid and the drawing layer have to be rebuilt at full size after the size passes
            // through zero.
            g.Size = new Size(200, 200);
            g.Line(new PointF(-10, 0), new PointF(10, 0), Color.Blue);
            Bitmap b = Painted(g);
            // The lower right quarter should still show grid lines after the resize.
            Assert.True(Count(b, new Rectangle(100, 120, 100, 80), Red) > 0);
            // The line crosses the whole control at y = 0, above the grid's dots on that row.
            Assert.Equal(200, Count(b, new Rectangle(0, 100, 200, 1), Blue));
        }
    }
}
