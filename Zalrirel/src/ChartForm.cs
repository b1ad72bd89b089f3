/*
 * Keeps each value a register reports and draws them as one line scaled to the window. The
 * register's event thread appends under a lock and queues a repaint on the window's thread, and
 * OnPaint draws from a copy of the list. Setting Register subscribes to its event and closing the
 * form unsubscribes, so Register must be set before the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Zalrirel
{
    /// <summary>
    /// Plots a register's value each time its SampleArrived fires, drawn with GDI+ on the form.
    /// </summary>
    public class ChartForm : Form
    {
        /// <summary>
        /// Written by the thread that raises SampleArrived and read by painting through Samples, so
        /// every access holds this list's lock.
        /// </summary>
        private readonly List<decimal> _Samples = new List<decimal>();
        private DIODevice.RegisterItem _Register;

        public DIODevice.RegisterItem Register
        {
            get { return _Register; }
            set
            {
                _Register = value;
                Text = value.ViewTitle;
                _Register.SampleArrived += Register_SampleArrived;
            }
        }

        /// <summary>
        /// The values plotted so far, oldest first.
        /// </summary>
        public decimal[] Samples { get { lock (_Samples) return _Samples.ToArray(); } }

        public ChartForm()
        {
            ClientSize = new Size(480, 240);
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
            FormClosed += ChartForm_FormClosed;
        }

        private void ChartForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _Register.SampleArrived -= Register_SampleArrived;
        }

        private void Register_SampleArrived(object sender, DIODevice.RegisterChangedEventArgs e)
        {
            lock (_Samples)
                _Samples.Add(e.Value);
            // Samples arrive on a timer thread; the redraw is done on the window's thread.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new Action(Invalidate));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            decimal[] samples = Samples;
            // DrawLines needs at least two points, so the plot stays blank until the second sample
            // arrives.
            if (samples.Length < 2)
                return;
            decimal min = samples.Min();
            decimal top = samples.Max();
            // A flat series would divide by zero. With every sample 5, max becomes 6, so (6 - 5) /
            // (6 - 5) = 1 and each point lands on the bottom line of the plot.
            decimal max = top == min ? min + 1 : top;
            float height = ClientSize.Height - 30;
            // In a 480×240 client area with five samples, x steps by 119.75 from 0 to 479. The
            // usable height is 210, so y runs from 20 at the largest value down to 230 at the
            // smallest, which leaves the top band free for the label.
            PointF[] points = samples.Select((v, i) => new PointF(
                i * (ClientSize.Width - 1f) / (samples.Length - 1),
                20 + height * (float)((max - v) / (max - min)))).ToArray();
            e.Graphics.DrawLines(Pens.Blue, points);
            // The range shows top, the real largest sample, not the max widened for a flat series.
            e.Graphics.DrawString(_Register.NiceValue + "   (" + min + " .. " + top + ")", Font, Brushes.Black, 2, 2);
        }
    }
}
