using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace HMI.Controls
{
    /// <summary>
    /// Draws an analog indicator with red and green scales
    /// </summary>
    [LocalizedDescription("AnalogIndicatorWithScales.Desc")]
    [System.Drawing.ToolboxBitmap(typeof(AnalogIndicator), "AnalogIndicator.png")]
    public class AnalogIndicatorWithScales : AnalogIndicator
    {
        /// <summary>
        /// Band limits are in the same units as Minimum and Maximum. The setters do not check them;
        /// a band whose maximum is not above its minimum is simply not drawn.
        /// </summary>
        private decimal greenColorMinimum = 0;
        private decimal greenColorMaximum = 50;

        private decimal yellowColorMinimum = 50;
        private decimal yellowColorMaximum = 75;

        private decimal redColorMinimum = 75;
        private decimal redColorMaximum = 100;

        private struct ScaleMarking
        {
            public decimal start;
            public decimal end;
            public int colorIndex; // Index to markingColors Array.
        };

        // Array to save all Colors for the Rings on the Board (0 = Green, 1 = dark Yellow, 2 = Red).
        private static readonly System.Drawing.Color[] markingColors = new Color[]{System.Drawing.Color.Green, Color.FromArgb(235,225,0),System.Drawing.Color.Red};

        [System.ComponentModel.Browsable(true)]
        [HMIBrowsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [LocalizedDescription("AnalogIndicatorWithScales.GreenColorMinimumDesc")]
        public decimal GreenColorMinimum { get { return greenColorMinimum; } set { greenColorMinimum = value; InvalidateWithBoard(); } }
        [System.ComponentModel.Browsable(true)]
        [HMIBrowsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [LocalizedDescription("AnalogIndicatorWithScales.GreenColorMaximumDesc")]
        public decimal GreenColorMaximum { get { return greenColorMaximum; } set { greenColorMaximum = value; InvalidateWithBoard(); } }
        [System.ComponentModel.Browsable(true)]
        [HMIBrowsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [LocalizedDescription("AnalogIndicatorWithScales.YellowColorMinimumDesc")]
        public decimal YellowColorMinimum { get { return yellowColorMinimum; } set { yellowColorMinimum = value; InvalidateWithBoard(); } }
        [System.ComponentModel.Browsable(true)]
        [HMIBrowsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [LocalizedDescription("AnalogIndicatorWithScales.YellowColorMaximumDesc")]
        public decimal YellowColorMaximum { get { return yellowColorMaximum; } set { yellowColorMaximum = value; InvalidateWithBoard(); } }
        [System.ComponentModel.Browsable(true)]
        [HMIBrowsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [LocalizedDescription("AnalogIndicatorWithScales.RedColorMinimumDesc")]
        public decimal RedColorMinimum { get { return redColorMinimum; } set { redColorMinimum = value; InvalidateWithBoard(); } }
        [System.ComponentModel.Browsable(true)]
        [HMIBrowsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [LocalizedDescription("AnalogIndicatorWithScales.RedColorMaximumDesc")]
        public decimal RedColorMaximum { get { return redColorMaximum; } set { redColorMaximum = value; InvalidateWithBoard(); } }

        /// <summary>
        /// Draw a scale marking in the defined color
        /// </summary>
        /// <param name="g">The graphics context to use for drawing</param>
        /// <param name="start">The starting value of the scale marking</param>
        /// <param name="end">The end value of the scale marking</param>
        /// <param name="color">The color to use for drawing the scale marking</param>
        /// <param name="rect">The bounding rect of the complete gauge</param>
        private void drawScaleMarking(System.Drawing.Graphics g, decimal start, decimal end, Color color, Rectangle rect)
        {
            // An empty or reversed band draws nothing.
            if (end <= start)
            {
                return;
            }
            decimal min = Minimum;
            decimal Range = Maximum - Minimum;

            // Maps band limits to 0..1 of the dial. Example: Minimum 0, Maximum 100, yellow 50..75
            // gives 0.5 and 0.75, so a 67.5 degree sweep starting 135 degrees past MinPosAngle.
            double StartRatio = ((double)(start - min)) / ((double)Range);
            double EndRatio = ((double)(end - min)) / ((double)Range);

            // The whole indicator covers an angle of 270 degrees,
            // running from -225 to +45 degrees,
            // so a 0..1 ratio is transformed into an angle by
            // angle = -225 + 270 * ratio
            double StartAngle = MinPosAngle + 270 * StartRatio;
            double EndAngle = MinPosAngle + 270 * EndRatio;
            // Parts of a band outside Minimum..Maximum are cut off at the ends of the dial arc.
            if (StartAngle < MinPosAngle)
            {
                StartAngle = MinPosAngle;
            }
            if (EndAngle > MaxPosAngle)
            {
                EndAngle = MaxPosAngle;
            }
            // A band that lies completely outside the range ends up with no sweep after clamping
            // and is skipped.
            if (EndAngle <= StartAngle)
            {
                return;
            }
            using (var sb = new System.Drawing.SolidBrush(color))
                g.FillPie(sb, rect, (float)StartAngle, (float)(EndAngle - StartAngle));
        }

        protected override void DrawBoardBackground(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
        {
            // First draw the whole background to lightsteelblue
            g.FillPie(Brushes.LightSteelBlue, rect, MinPosAngle, 270);

            // Create an Arry which contains our values for the different Board regions and sort it by order to draw.
            ScaleMarking[] markings = new ScaleMarking[3];
            markings[0].start = greenColorMinimum;
            markings[0].end = greenColorMaximum;
            markings[0].colorIndex = 0;
            markings[1].start = yellowColorMinimum;
            markings[1].end = yellowColorMaximum;
            markings[1].colorIndex = 1;
            markings[2].start = redColorMinimum;
            markings[2].end = redColorMaximum;
            markings[2].colorIndex = 2;

            // Sortieren nach Größe des Bereiches
            // Am Ende wird die gestesamte Fläche weiß gemalt, dahr dürfen sich innere Bereiche nicht überdecken,
            // weil sie sonst die äußeren überdecken
            Array.Sort(markings, (ScaleMarking v1, ScaleMarking v2) =>
            {
                // Wider bands are drawn first, so a narrower band lying inside a wider one is
                // painted later and stays visible. Bands of equal width are drawn in colorIndex
                // order, so red wins where equal-width bands overlap.
                if (v1.start <= v2.start && v1.end >= v2.end && v1.end - v1.start > v2.end - v2.start)
                {
                    return -1; // Ringbereich 1 umschließt Ringbereich 2 und ist größer
                }
                if (v2.start <= v1.start && v2.end >= v1.end && v2.end - v2.start > v1.end - v1.start)
                {
                    return 1; // Ringbereich 2 umschließt Ringbereich 1 und ist größer
                }
                int bySize = (v2.end - v2.start).CompareTo(v1.end - v1.start);
                return bySize != 0 ? bySize : v1.colorIndex.CompareTo(v2.colorIndex);
            });

            for (int i = 0; i < markings.Length; i++)
            {
                drawScaleMarking(g, markings[i].start, markings[i].end, markingColors[markings[i].colorIndex], rect);
            }

            // Finally draw the inner circle to create the
            // interesting parts only to the outer border
            g.FillEllipse(Brushes.White, new RectangleF(rect.Width * 0.05f, rect.Height * 0.05f, rect.Width * 0.9f + 2, rect.Height * 0.9f + 2));
        }
    }
}
