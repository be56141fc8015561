/*
 * Draws up to four line traces into a 740x190 plot through the DrawingContext it is given. The
 * caller sets each channel's integer range in min_ival/max_ival and its label numbers in
 * min_val/max_val, then calls draw_guide_line. After that, for each channel it calls first with
 * the first sample and draw for each later x. The last array carries each channel's previous point
 * from one draw call to the next, so the segments join into one polyline per channel.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// 計測値グラフ(740x190)の描画。最大4本の折れ線を、それぞれmin_ival～max_ivalの幅で描く
    /// </summary>
    public class DrawSub
    {
        private const int GRAPH_WIDTH = 740;
        private const int GRAPH_HEIGHT = 190;
        private const int MARGIN = 5;

        /// <summary>
        /// Every call to point reads this scale, so set it before calling first and draw.
        /// </summary>
        public int[] min_ival = new int[4];
        public int[] max_ival = new int[4];
        public double[] min_val = new double[4];
        public double[] max_val = new double[4];

        private DrawingContext dc;
        private int[] itemIndex;
        private Point[] last = new Point[4];
        private Pen[] pens = { new Pen(Brushes.Red, 1), new Pen(Brushes.Blue, 1), new Pen(Brushes.Green, 1), new Pen(Brushes.DarkOrange, 1) };

        public DrawSub(DrawingContext dc, int[] itemIndex)
        {
            this.dc = dc;
            this.itemIndex = itemIndex;
        }

        public void draw_guide_line()
        {
            Pen guide = new Pen(Brushes.LightGray, 1);
            // These are quarter lines across the 180-pixel plot height, at y = 5, 50, 95, 140 and
            // 185.
            for (int i = 0; i <= 4; i++)
            {
                double y = MARGIN + (GRAPH_HEIGHT - 2 * MARGIN) * i / 4.0;
                dc.DrawLine(guide, new Point(MARGIN, y), new Point(GRAPH_WIDTH - MARGIN, y));
            }
            for (int ch = 0; ch < 4; ch++)
            {
                if (itemIndex[ch] >= 0)
                {
                    draw_label(ch, max_val[ch], MARGIN);
                    draw_label(ch, min_val[ch], GRAPH_HEIGHT - MARGIN - 14);
                }
            }
        }

        private void draw_label(int ch, double val, double y)
        {
            FormattedText text = new FormattedText(val.ToString("g4"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                   new Typeface("Meiryo UI"), 11, pens[ch].Brush, 1.0);
            // Labels move 60 pixels right per channel, so channel 0 starts at x = 7 and channel 3
            // at x = 187.
            dc.DrawText(text, new Point(MARGIN + 2 + ch * 60, y));
        }

        private Point point(int ch, int x, int value)
        {
            int range = max_ival[ch] - min_ival[ch];
            // A zero or inverted range becomes 1 so that the division stays finite.
            if (range <= 0) range = 1;
            // For example, with a range of 0..1000, a value of 250 gives y = 185 - 250*180/1000 =
            // 140. Values outside the range are not clamped.
            double y = GRAPH_HEIGHT - MARGIN - (double)(value - min_ival[ch]) * (GRAPH_HEIGHT - 2 * MARGIN) / range;
            return new Point(MARGIN + x, y);
        }

        /// <summary>
        /// Call this before draw for the channel, or that channel's first segment starts at (0,0).
        /// </summary>
        public void first(int ch, int value)
        {
            last[ch] = point(ch, 0, value);
        }

        public void draw(int ch, int x, int value)
        {
            Point p = point(ch, x, value);
            dc.DrawLine(pens[ch], last[ch], p);
            last[ch] = p;
        }
    }

    public class DrawSub_ecu : DrawSub { public DrawSub_ecu(DrawingContext dc, int[] itemIndex) : base(dc, itemIndex) { } }
    public class DrawSub_tcu : DrawSub { public DrawSub_tcu(DrawingContext dc, int[] itemIndex) : base(dc, itemIndex) { } }
    public class DrawSub_ac : DrawSub { public DrawSub_ac(DrawingContext dc, int[] itemIndex) : base(dc, itemIndex) { } }
    public class DrawSub_cc : DrawSub { public DrawSub_cc(DrawingContext dc, int[] itemIndex) : base(dc, itemIndex) { } }
    public class DrawSub_4ws : DrawSub { public DrawSub_4ws(DrawingContext dc, int[] itemIndex) : base(dc, itemIndex) { } }
}
