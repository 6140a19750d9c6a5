// Stand-in for System.Windows.Forms.DataVisualization.Charting: Mono's assembly is only a shell
// (ChartAreas.Add throws). Only the members the program and its designer use; Series are drawn as lines.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ScrollBarButtonStyles { None, ResetZoom, SmallScroll, All }

    /// <summary>
    /// Cursor, zoom and scroll-bar settings are only stored in this stub. The library's chart acts
    /// on them for user selection, zooming and scrolling, but nothing here reads them.
    /// </summary>
    public class Cursor
    {
        public bool IsUserEnabled { get; set; }
        public bool IsUserSelectionEnabled { get; set; }
        public double LineWidth { get; set; }
        public Color SelectionColor { get; set; }
    }

    public class AxisScaleView { public bool Zoomable { get; set; } }

    public class AxisScrollBar
    {
        public ScrollBarButtonStyles ButtonStyle { get; set; }
        public double Size { get; set; }
        public bool IsPositionedInside { get; set; }
    }

    public class Axis
    {
        public AxisScaleView ScaleView { get; } = new AxisScaleView();
        public AxisScrollBar ScrollBar { get; } = new AxisScrollBar();
    }

    public class ChartArea
    {
        public ChartArea() { }
        public ChartArea(string name) { Name = name; }
        public string Name { get; set; }
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();
        public Axis AxisX { get; } = new Axis();
    }

    public class DataPoint
    {
        public DataPoint(double x, double y) { XValue = x; YValues = new[] { y }; }
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : List<DataPoint>
    {
        internal Action Changed;   // set by the chart that draws this series, as the real chart repaints on data changes
        public int AddXY(double x, double y) { Add(new DataPoint(x, y)); Changed?.Invoke(); return Count - 1; }
        public new void Clear() { base.Clear(); Changed?.Invoke(); }
    }

    public class Series
    {
        public Series() { }
        public Series(string name) { Name = name; }
        public string Name { get; set; }
        /// <summary>
        /// Series start Blue here. The library's series start with an empty color and take one from
        /// the chart's palette.
        /// </summary>
        public Color Color { get; set; } = Color.Blue;
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class Chart : Control
    {
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();
        public List<Series> Series { get; } = new List<Series>();

        public Chart() { BackColor = Color.White; DoubleBuffered = true; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Series s in Series) { s.Points.Changed = Invalidate; }
            var pts = Series.SelectMany(s => s.Points).ToList();
            if (pts.Count < 2) { return; }
            double x0 = pts.Min(p => p.XValue), x1 = pts.Max(p => p.XValue);
            double y0 = Math.Min(0, pts.Min(p => p.YValues[0])), y1 = pts.Max(p => p.YValues[0]);
            if (x1 <= x0) { x1 = x0 + 1; }
            if (y1 <= y0) { y1 = y0 + 1; }
            Rectangle r = new Rectangle(40, 10, Width - 50, Height - 30);
            e.Graphics.DrawRectangle(Pens.Gray, r);
            e.Graphics.DrawString(y1.ToString("G4"), Font, Brushes.Black, 2, r.Top);
            e.Graphics.DrawString(x1.ToString("G4"), Font, Brushes.Black, r.Right - 30, r.Bottom + 2);
            foreach (Series s in Series)
            {
                if (s.Points.Count < 2) { continue; }
                PointF[] line = s.Points.Select(p => new PointF(
                    r.Left + (float)((p.XValue - x0) / (x1 - x0) * r.Width),
                    r.Bottom - (float)((p.YValues[0] - y0) / (y1 - y0) * r.Height))).ToArray();
                using (var pen = new Pen(s.Color, 2)) { e.Graphics.DrawLines(pen, line); }
            }
        }
    }
}
