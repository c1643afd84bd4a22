using System;
using System.Drawing;
using System.Windows.Forms;
using Graph;

namespace Example
{
    // A form with a UsGraph filling it. Given a file name, it also saves the drawing there.
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "UsGraph";
            form.ClientSize = new Size(420, 420);
            UsGraph graph = new UsGraph();
            graph.XTick = 2;
            graph.YTick = 2;
            graph.BackColor = Color.White;
            graph.ForeColor = Color.Blue;
            // The control empties its drawing layer on every resize, so draw again after it.
            graph.ClientSizeChanged += (sender, e) => Draw(graph, args);
            graph.Dock = DockStyle.Fill;
            form.Controls.Add(graph);
            Application.Run(form);
        }

        static void Draw(UsGraph graph, string[] args)
        {
            graph.Axis(new PointF(-10, 0), new PointF(10, 0), Color.Black);
            graph.Axis(new PointF(0, -10), new PointF(0, 10), Color.Black);
            graph.Line(new PointF(-10, -10), new PointF(10, 10), Color.Red);
            PointF[] curve = new PointF[41];
            for (int i = 0; i < curve.Length; i++)
            {
                float x = -10 + i * 0.5f;
                curve[i] = new PointF(x, x * x / 10 - 5);
            }
            graph.Lines(curve);
            graph.Legend("y = x*x/10 - 5", graph.Font, Brushes.Blue, new PointF(-9, 9));
            graph.Invalidate();
            if (args.Length > 0) graph.SaveImage(args[0]);
        }
    }
}
