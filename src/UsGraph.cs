/*
 * Draws a two-layer plot inside a PictureBox: a grid bitmap and a drawing bitmap that callers fill
 * with lines, dashed axes and text given in data coordinates. Transform turns each data point into
 * pixels, using the _dataRect and _screenRect that drawGrid sets. Property setters and the resize
 * and back-color handlers set _needsUpdate and call updateGraph, which rebuilds the grid and
 * always replaces the drawing bitmap, so anything plotted must be drawn again after such a change.
 * Paint stacks the grid first and the drawing layer on top, and the drawing methods only paint
 * into the bitmap, leaving the caller to invalidate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Graph
{
    public partial class UsGraph : PictureBox
    {
        /// <summary>
        /// Marks the grid bitmap as stale; updateGraph reads and clears it, and it stays set if the
        /// control has zero size at that moment.
        /// </summary>
        bool _needsUpdate;
        /// <summary>
        /// _bmGrid with _grGrid holds the background grid, and _bm with _gr holds the plotted
        /// content drawn over it; each Graphics draws into the Bitmap beside it and is disposed
        /// together with it.
        /// </summary>
        Bitmap _bm, _bmGrid; Graphics _gr, _grGrid;
        /// <summary>
        /// _dataRect has Y = ymin and Height = ymax - ymin, so its Top is the smallest data y and
        /// Transform flips it to the screen bottom.
        /// </summary>
        RectangleF _dataRect, _screenRect;
        public enum GridStyle { None, Independent, XBased, YBased, Scope };
        /// <summary>
        /// Grid spacing in data units; the grid loops step by these values, so they must be
        /// positive for the loops to end.
        /// </summary>
        float _xtick = 1, _ytick = 1;
        GridStyle _gridStyle = GridStyle.Independent;
        float _xmin = -10, _xmax = 10, _ymin = -10, _ymax = 10;
        Color _gridColor = Color.Gray;

        [DefaultValue(GridStyle.Independent)]
        public GridStyle Style { get { return _gridStyle; }
            // Every setter in this class follows the same order: store, mark stale, rebuild the
            // bitmaps, then Invalidate and Update to repaint at once; the rebuild also replaces
            // the drawing bitmap, erasing what was plotted.
            set { _gridStyle = value; _needsUpdate = true; 
                updateGraph(); Invalidate(); Update(); }
        }
        [DefaultValue(1.0)]
        public float XTick
        {
            get
            {
                return _xtick;
            }
            set
            {
                _xtick = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        [DefaultValue(1.0)]
        public float YTick
        {
            get
            {
                return _ytick;
            }
            set
            {
                _ytick = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        [DefaultValue(-10.0)]
        public float XMin
        {
            get
            {
                return _xmin;
            }
            set
            {
                _xmin = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        [DefaultValue(10.0)]
        public float XMax
        {
            get
            {
                return _xmax;
            }
            set
            {
                _xmax = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        [DefaultValue(-10.0)]
        public float YMin
        {
            get
            {
                return _ymin;
            }
            set
            {
                _ymin = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        [DefaultValue(10.0)]
        public float YMax
        {
            get
            {
                return _ymax;
            }
            set
            {
                _ymax = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        public Color GridColor
        {
            get
            {
                return _gridColor;
            }
            set
            {
                _gridColor = value;
                _needsUpdate = true;
                updateGraph();
                Invalidate();
                Update();
            }
        }

        public UsGraph()
        {
            InitializeComponent();
            // Double buffering together with painting only in WM_PAINT keeps the two-layer redraw
            // from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.DoubleBuffer, true);
            UpdateStyles();
            BackColorChanged += new EventHandler(UsGraph_BackColorChanged);
            // _bmGrid starts null, so this first call builds the grid even though _needsUpdate is
            // false.
            updateGraph();
        }
        /// <summary>
        /// x maps linearly and y is flipped so larger data values rise; with from = (-10,-10,20,20)
        /// and to = (0,0,400,200), the point (5,0) gives x = 15/20*400 = 300 and y =
        /// (-10-0)/20*200+200 = 100.
        /// </summary>
        public PointF Transform(RectangleF from, RectangleF to, PointF pt_src)
        {
            PointF pt = new PointF();
            pt.X = (pt_src.X - from.Left) / from.Width * to.Width + to.Left;
            pt.Y = (from.Top - pt_src.Y) / from.Height * to.Height + to.Bottom;
            return pt;
        }
        /// <summary>
        /// Sets only the fields and _dataRect; the grid is not redrawn here and keeps its old lines
        /// until a setter, resize or back-color change rebuilds it.
        /// </summary>
        public void SetHorizontalBounds(float xmin, float xmax)
        {
            _xmin = xmin;
            _xmax = xmax;
            _dataRect = new RectangleF(_xmin, _ymin, _xmax - _xmin, _ymax - _ymin);
        }
        public void SetVerticalBounds(float ymin, float ymax)
        {
            _ymin = ymin;
            _ymax = ymax;
            _dataRect = new RectangleF(_xmin, _ymin, _xmax - _xmin, _ymax - _ymin);
        }
        void updateGraph()
        {
            // A Bitmap cannot have a zero Width or Height, as while the control is laid out or
            // minimised, so the change waits for the next resize to a visible size.
            if (Width == 0 || Height == 0) return;
            // Disposing and nulling the old grid lets the null check below rebuild it at the
            // current size, scale and colors.
            if (_needsUpdate)
            {
                _needsUpdate = false;
                if (_grGrid != null) _grGrid.Dispose();
                if (_bmGrid != null) _bmGrid.Dispose();
                _bmGrid = null;
            }
            if (_bmGrid == null)
            {
                _bmGrid = new Bitmap(Width, Height);
                _grGrid = Graphics.FromImage(_bmGrid);
                drawGrid();
            }
            // The drawing layer is always recreated at the control's size, so anything plotted
            // before this call is discarded.
            if (_gr != null) _gr.Dispose();
            if (_bm != null) _bm.Dispose();
            _bm = new Bitmap(Width, Height);
            _gr = Graphics.FromImage(_bm);
        }
        public void Clear()
        {
            // Filling with Transparent, not BackColor, lets the grid layer show through everywhere
            // nothing is plotted.
            _gr.Clear(Color.Transparent);
            Invalidate();
        }
        public void SaveImage(string filename)
        {
            _bm.Save(filename);
        }
        /// <summary>
        /// Draws into the bitmap only; the result appears on the next paint, so callers invalidate
        /// after drawing.
        /// </summary>
        public void Line(PointF p0, PointF p1, Color color)
        {
            _gr.SmoothingMode = SmoothingMode.AntiAlias;
            PointF a = Transform(_dataRect, _screenRect, p0);
            PointF b = Transform(_dataRect, _screenRect, p1);
            using (Pen p = new Pen(color))
            {
                _gr.DrawLine(p, a, b);
            }
        }
        public void Lines(PointF[] p)
        {
            // Joins each point to the next in ForeColor; an array of fewer than two points draws
            // nothing.
            for (int i = 1; i < p.Length; i++)
                Line(p[i - 1], p[i], ForeColor);
        }
        public void Axis(PointF p0, PointF p1, Color color)
        {
            _gr.SmoothingMode = SmoothingMode.AntiAlias;
            PointF a = Transform(_dataRect, _screenRect, p0);
            PointF b = Transform(_dataRect, _screenRect, p1);
            Pen p = new Pen(color);
            // Two pixels on and two off, as dash lengths are in pen widths and this pen is one
            // pixel wide.
            p.DashPattern = new float[] { 2.0f, 2.0f };
            _gr.DrawLine(p, a, b);
            p.Dispose();
        }
        public void Legend(string text, Font font, Brush brush, PointF p)
        {
            // The transformed point is the top-left corner of the text.
            PointF p1 = Transform(_dataRect, _screenRect, p);
            _gr.DrawString(text, font, brush, p1);
        }

        private void UsGraph_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The grid goes first so the drawing layer, transparent where nothing was drawn, lies
            // on top of it.
            g.DrawImageUnscaled(_bmGrid, 0, 0);
            g.DrawImageUnscaled(_bm, 0, 0);
        }

        void drawGrid()
        {
            // Clearing with BackColor is why a back-color change must rebuild the grid.
            _grGrid.Clear(BackColor);
            Pen p = new Pen(GridColor);

            // draw dashed grid
            float pixelsPerXUnit = Size.Width / (XMax - XMin);
            float[] patternx = new float[2]; patternx[0] = 1;
            // Dash is 1 px on and pixelsPerXUnit*2-1 px off, so with pixelsPerXUnit = 10 one dot
            // repeats every 20 px, which is every 2 data units. If pixelsPerXUnit is below 1, the
            // gap stays 1 px, as close as dots go.
            patternx[1] = Math.Max(pixelsPerXUnit*2-1, 1);
            // Same dotted pattern as for x, but scaled by vertical pixels per data unit.
            float pixelsPerYUnit = Size.Height / (YMax - YMin);
            float[] patterny = new float[2]; patterny[0] = 1;
            patterny[1] = Math.Max(pixelsPerYUnit*2-1, 1);

            // The clip bounds cover the whole grid bitmap, so the data range spans the full
            // control.
            _screenRect = _grGrid.VisibleClipBounds;
            _dataRect = new RectangleF(_xmin, _ymin, _xmax - _xmin, _ymax - _ymin);

            // GridStyle.None matches no case, leaving only the background.
            switch(_gridStyle)
            {
                case GridStyle.Scope:
                    p.DashPattern = patternx;
                    // Starts at _xmin and stops before _xmax, so a line falls at each tick from
                    // the left edge while the right edge gets none.
                    for (float x = _xmin; x < _xmax;x+=_xtick)
                    {
                        PointF p0 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Bottom));
                        PointF p1 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Top));
                        _grGrid.DrawLine(p, p0, p1);
                    }
                    for (float y = _ymin; y < _ymax; y+=_ytick)
                    {
                        PointF p0 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Left, y));
                        PointF p1 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Right, y));
                        _grGrid.DrawLine(p, p0, p1);
                    }
                    break;
                case GridStyle.Independent:
                    {
                        // Vertical lines use the y-based pattern because their dots run along the
                        // y axis; horizontal lines then use the x-based one.
                        p.DashPattern = patterny;
                        for (float x = _xmin; x < _xmax; x += _xtick)
                        {
                            PointF p0 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Bottom));
                            PointF p1 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Top));
                            _grGrid.DrawLine(p, p0, p1);
                        }
                        p.DashPattern = patternx;
                        for (float y = _ymin; y < _ymax; y += _ytick)
                        {
                            PointF p0 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Left, y));
                            PointF p1 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Right, y));
                            _grGrid.DrawLine(p, p0, p1);
                        }
                    }
                    break;
                case GridStyle.XBased:
                    {
                        p.DashPattern = patternx;
                        for (float x = _xmin; x < _xmax; x += _xtick)
                        {
                            PointF p0 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Bottom));
                            PointF p1 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Top));
                            _grGrid.DrawLine(p, p0, p1);
                        }
                        // XBased spaces horizontal lines by XTick too, giving square cells in data
                        // units.
                        for (float y = _ymin; y < _ymax; y += _xtick)
                        {
                            PointF p0 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Left, y));
                            PointF p1 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Right, y));
                            _grGrid.DrawLine(p, p0, p1);
                        }
                    }
                    break;
                case GridStyle.YBased:
                    {
                        // YBased sets no DashPattern, so its lines are solid, and both directions
                        // use YTick.
                        for (float x = _xmin; x < _xmax; x += _ytick)
                        {
                            PointF p0 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Bottom));
                            PointF p1 = Transform(_dataRect, _screenRect, new PointF(x, _dataRect.Top));
                            _grGrid.DrawLine(p, p0, p1);
                        }
                        for (float y = _ymin; y < _ymax; y += _ytick)
                        {
                            PointF p0 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Left, y));
                            PointF p1 = Transform(_dataRect, _screenRect, new PointF(_dataRect.Right, y));
                            _grGrid.DrawLine(p, p0, p1);
                        }
                    }
                    break;
            }
            p.Dispose();         
        }

        private void UsGraph_ClientSizeChanged(object sender, EventArgs e)
        {
            // The grid bitmap is sized and scaled to the control, so a resize rebuilds it too.
            _needsUpdate = true;
            updateGraph();
        }

        void UsGraph_BackColorChanged(object sender, EventArgs e)
        {
            // A new BackColor fills the grid bitmap only when it is rebuilt, so it is marked stale
            // here.
            _needsUpdate = true;
            updateGraph();
        }
    }
}
