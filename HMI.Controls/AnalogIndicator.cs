/*
 * Draws a round gauge whose 270-degree scale runs clockwise from the lower left (-225 degrees)
 * over the top to the lower right (45 degrees), with a triangular pointer that shows Value. The
 * face (background arc, small and large tick marks, numeric labels and stop pins) depends on the
 * range, scale steps, size, font and back color. drawBoard renders it into a cached bitmap, and
 * every change to those inputs goes through InvalidateWithBoard, which drops the bitmap so the
 * next OnPaint rebuilds it. Only the pointer is recomputed on every paint. Between BeginInit and
 * EndInit the range setters skip validation so properties can be assigned in any order, and
 * EndInit checks the result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HMI.Controls
{
    /// <summary>
    /// Control for indication of deal value
    /// </summary>
    [LocalizedDescriptionAttribute("AnalogIndicator.Desc")]
    [ToolboxBitmap(typeof(AnalogIndicator), "AnalogIndicator.png")]
    [DefaultProperty("Value")]
    public class AnalogIndicator : Control, ISupportInitialize
    {
        #region Private fields

        /// <summary>Default minimum - zero</summary>
        private const int defaultMinimum = 0;
        /// <summary>Default maximum - 100</summary>
        private const int defaultMaximum = 100;
        /// <summary>Default large scale - 25</summary>
        private const int defaultLargeScale = 25;
        /// <summary>Default small scale - 5</summary>
        private const int defaultSmallScale = 5;

        /// <summary>Minimal position of pointer</summary>
        protected const int MinPosAngle = -225;
        /// <summary>Maximal position of pointer</summary>
        protected const int MaxPosAngle = 45;
        /// <summary>
        /// The pointer may swing 25 degrees past either end of the scale for out-of-range values;
        /// the stop pins sit at 27 degrees, just beyond that limit.
        /// </summary>
        private const int absoluteMinAngle = MinPosAngle - 25;
        private const int absoluteMaxAngle = MaxPosAngle + 25;
        /// <summary>
        /// Caps on drawn tick marks per kind; drawBoard thins larger counts by halving until they
        /// fit.
        /// </summary>
        private const int maxSmallScalePoints = 121;
        private const int maxLargeScalePoints = 21;

        /// <summary>
        /// Set by BeginInit and cleared by EndInit. While set, range and step setters store values
        /// without validating or invalidating.
        /// </summary>
        private bool isInitializing;
        private decimal value;
        private decimal minimum;
        private decimal maximum = defaultMaximum;
        private decimal smallScale = defaultSmallScale;
        private decimal largeScale = defaultLargeScale;
        /// <summary>
        /// Cached rendering of the face, sized to boardRectangle; null means it must be rebuilt on
        /// the next paint.
        /// </summary>
        private Bitmap boardImage;
        /// <summary>
        /// Largest square centred in the client area. It stays empty until the first size change or
        /// paint computes it.
        /// </summary>
        private Rectangle boardRectangle = Rectangle.Empty;

        #endregion

        #region Constructors and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogIndicator"/> class.
        /// </summary>
        public AnalogIndicator()
        {
            // Paints through OnPaint with double buffering and a full repaint on resize, allows a
            // transparent BackColor and never takes focus.
            SetStyle(ControlStyles.Opaque, false);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the default size of the control.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                return new Size(200, 200);
            }
        }

        /// <summary>
        /// Gets or sets the minimum volue of the control.
        /// </summary>
        /// <value>Scale minimum, a first value on scale.</value>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("AnalogIndicator.MinimumDesc")]
        public decimal Minimum
        {
            get
            {
                return this.minimum;
            }
            set
            {
                // Assigned without the range check during initialization, since Maximum may not be
                // set yet.
                if (isInitializing)
                {
                    this.minimum = value;
                    return;
                }
                if (value != this.minimum)
                {
                    // Minimum must stay below Maximum. With the range 0..100, setting Minimum to
                    // 150 throws and leaves the field unchanged, so Maximum has to be raised
                    // first.
                    if (value >= this.maximum)
                    {
                        throw new ArgumentException(LocalizationManager.GetString("AnalogIndicator.MinimumErr"));
                    }
                    this.minimum = value;
                    this.InvalidateWithBoard();
                }
            }
        }


        /// <summary>
        /// Designer convention: the value is written to generated code only when it differs from 0,
        /// and ResetMinimum restores that default.
        /// </summary>
        private bool ShouldSerializeMinimum()
        {
            return this.minimum != 0;
        }

        private void ResetMinimum()
        {
            this.Minimum = 0;
        }

        /// <summary>
        /// Gets or sets the maximum volue of the control.
        /// </summary>
        /// <value>Scale maximum, a last value on scale.</value>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("AnalogIndicator.MaximumDesc")]
        public decimal Maximum
        {
            get
            {
                return this.maximum;
            }
            set
            {
                if (isInitializing)
                {
                    this.maximum = value;
                    return;
                }
                if (value != this.maximum)
                {
                    // The mirror rule of Minimum: Maximum must stay above Minimum, so lowering
                    // both below the old range means setting Minimum first.
                    if (value <= this.minimum)
                    {
                        throw new ArgumentException(LocalizationManager.GetString("AnalogIndicator.MaximumErr"));
                    }
                    this.maximum = value;
                    this.InvalidateWithBoard();
                }
            }
        }

        private bool ShouldSerializeMaximum()
        {
            return this.maximum != defaultMaximum;
        }

        private void ResetMaximum()
        {
            this.Maximum = defaultMaximum;
        }

        /// <summary>
        /// Gets or sets the largest scale value
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [AmrType("Real", Min = 0.01)]
        [LocalizedDescriptionAttribute("AnalogIndicator.LargeScaleDesc")]
        public decimal LargeScale
        {
            get
            {
                return this.largeScale;
            }
            set
            {
                // The step must be positive even during initialization, since drawBoard divides
                // the range by it.
                if (value <= 0)
                {
                    throw new ArgumentException(LocalizationManager.GetString("AnalogIndicator.LargeScaleErr"));
                }
                if (this.largeScale != value)
                {
                    this.largeScale = value;
                    if (!isInitializing)
                    {
                        this.InvalidateWithBoard();
                    }
                }
            }
        }


        private bool ShouldSerializeLargeScale()
        {
            return this.largeScale != defaultLargeScale;
        }

        private void ResetLargeScale()
        {
            this.LargeScale = defaultLargeScale;
        }

        /// <summary>
        /// Gets or sets the smallest scale value
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [AmrType("Real", Min = 0.01)]
        [LocalizedDescriptionAttribute("AnalogIndicator.SmallScaleDesc")]
        public decimal SmallScale
        {
            get
            {
                return this.smallScale;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(LocalizationManager.GetString("AnalogIndicator.SmallScaleErr"));
                }
                if (this.smallScale != value)
                {
                    this.smallScale = value;
                    if (!isInitializing)
                    {
                        this.InvalidateWithBoard();
                    }
                }
            }
        }

        private bool ShouldSerializeSmallScale()
        {
            return this.smallScale != defaultSmallScale;
        }

        private void ResetSmallScale()
        {
            this.SmallScale = defaultSmallScale;
        }


        /// <summary>
        /// Gets or sets the value of the control
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescriptionAttribute("AnalogIndicator.ValueDesc")]
        public decimal Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Value has no range check; OnPaint clamps the pointer angle. Only the pointer is
                // repainted, and the cached face is kept.
                if (this.value != value)
                {
                    this.value = value;
                    if (!isInitializing)
                    {
                        this.Invalidate();
                    }
                }
            }
        }

        private bool ShouldSerializeValue()
        {
            return this.value != 0;
        }

        private void ResetValue()
        {
            this.Value = 0;
        }

        #endregion

        #region Overrides of base somponent methods

        /// <summary>
        /// Signals the object that initialization is starting.
        /// </summary>
        public void BeginInit()
        {
            isInitializing = true;
        }

        /// <summary>
        /// Signals the object that initialization is complete.
        /// </summary>
        public void EndInit()
        {
            // The flag is cleared before validation, so the setters validate again even when this
            // throws.
            this.isInitializing = false;
            if (this.minimum >= this.maximum)
            {
                throw new InvalidOperationException("Bad control initialization, value of Maximum must be larger that Minimum.");
            }
            // EndInit re-checks the scale steps, which their setters already reject when zero or
            // negative.
            if (this.largeScale <= 0 || this.smallScale <= 0)
            {
                throw new InvalidOperationException("Bad control initialization, value of LargeScale and SmallScale must be both larger than zero.");
            }
            // Rebuilds the face once with the final values instead of once per property during
            // initialization.
            this.InvalidateWithBoard();
        }


        #endregion

        #region Non Browsable properties
        /// <summary>
        /// Gets or sets the foreground color of the control.
        /// </summary>
        /// <returns>The foreground <see cref="T:System.Drawing.Color"/> of the control. The default is the value of the ControlText property.</returns>
        [HMIBrowsable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the text associated with this control.
        /// </summary>
        /// <returns>The text associated with this control.</returns>
        [HMIBrowsable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the background image displayed in the control.
        /// </summary>
        [HMIBrowsable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
            }
        }

        /// <summary>
        /// Gets or sets the background image layout as defined in the <see cref="T:System.Windows.Forms.ImageLayout"/> enumeration.
        /// </summary>
        /// <returns>One of the <see cref="T:System.Windows.Forms.ImageLayout"/> values.</returns>
        [HMIBrowsable(false)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ImageLayout BackgroundImageLayout
        {
            get
            {
                return base.BackgroundImageLayout;
            }
            set
            {
                base.BackgroundImageLayout = value;
            }
        }

        #endregion

        #region Board drawing code
        /// <summary>
        /// Drops the cached face and requests a repaint, so OnPaint redraws it from the current
        /// properties. Subclasses call it when anything drawn on the face changes.
        /// </summary>
        protected void InvalidateWithBoard()
        {
            if (boardImage != null)
            {
                boardImage.Dispose();
                boardImage = null;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Centres a square of the shorter side. For a 200x150 client area this gives (25, 0, 150,
        /// 150).
        /// </summary>
        private void calculateBoardRectangle()
        {
            int w = ClientRectangle.Width;
            int h = ClientRectangle.Height;
            if (w < h)
            {
                boardRectangle = new Rectangle(0, (h - w) / 2, w, w);
            }
            else
            {
                boardRectangle = new Rectangle((w - h) / 2, 0, h, h);
            }
        }

        /// <summary>
        /// Converts degrees to radians and returns the point at that angle and distance. Because
        /// screen y grows downward, larger angles turn clockwise.
        /// </summary>
        private PointF angularPoint(PointF center, double angle, double radius)
        {
            double r = angle * Math.PI / 180.0;
            return new PointF((float)(center.X + Math.Cos(r) * radius), (float)(center.Y + Math.Sin(r) * radius));
        }

        /// <summary>
        /// length is a fraction of radius: a tick of 0.10 at radius 98 runs from 88.2 to 97.75,
        /// ending just inside the rim.
        /// </summary>
        private void drawScaleLine(Graphics g, PointF center, double radius, double length, double angle, Pen pen)
        {
            double r1 = (1.0 - length) * radius;
            double r2 = radius - 0.25;
            PointF point1 = angularPoint(center, angle, r1);
            PointF point2 = angularPoint(center, angle, r2);
            g.DrawLine(pen, point1, point2);
        }

        /// <summary>
        /// Fills the 270-degree scale sector with light steel blue, then covers all but a narrow
        /// outer band with a white disc. This leaves a coloured arc along the scale; subclasses may
        /// override it to change the face.
        /// </summary>
        protected virtual void DrawBoardBackground(Graphics g, Rectangle rect)
        {
            g.FillPie(Brushes.LightSteelBlue, rect, MinPosAngle, 270);
            g.FillEllipse(Brushes.White, new RectangleF(rect.Width * 0.05F, rect.Height * 0.05F, rect.Width * 0.9F + 2, rect.Height * 0.9F + 2));
        }

        /// <summary>
        /// Renders the whole static face into a new bitmap the size of boardRectangle. OnPaint
        /// calls it only when the cache is empty.
        /// </summary>
        private void drawBoard()
        {
            if (boardImage != null)
            {
                boardImage.Dispose();
                boardImage = null;
            }
            boardImage = new Bitmap(boardRectangle.Width, boardRectangle.Height);
            using (Graphics g = Graphics.FromImage(boardImage))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                // An opaque BackColor is baked into the bitmap; otherwise the bitmap stays
                // transparent so whatever is behind the control shows through.
                g.Clear(BackColor.A == 255 ? BackColor : Color.Transparent);
                // The face is inset 2 pixels on each side. For a board of 4 pixels or less it
                // stays empty, and the cleared bitmap is still cached.
                Rectangle cl = new Rectangle(2, 2, boardImage.Width - 4, boardImage.Height - 4);
                if (cl.Width <= 0 || cl.Height <= 0) 
                    return;
                // The centre is cl.Width/2 + 1.5 rather than cl.Width/2 + 2, which equals the
                // centre OnPaint uses for the pointer (board width/2 - 0.5), so the pointer hub
                // matches the scale.
                PointF center = new PointF(cl.Width / 2F + 1.5F, cl.Height / 2F + 1.5F);
                double radius = cl.Width / 2.0;

                // Draw the white board and draw board for scale
                g.FillEllipse(Brushes.White, cl);
                DrawBoardBackground(g, cl);

                // Calculate counts of scale points
                decimal range = Math.Abs(maximum - minimum);
                // With the defaults 0..100, SmallScale 5 and LargeScale 25: 21 small ticks 13.5
                // degrees apart and 5 large ticks 67.5 degrees apart.
                int smallDiv = 1, largeDiv = 1;
                int smallPoints = (int)Math.Floor(range / smallScale) + 1;
                int largePoints = (int)Math.Floor(range / largeScale) + 1;
                // The angle steps use the unthinned counts; when ticks are thinned, each drawn
                // tick advances div steps.
                double smallScaleAngStep = 270.0 / ((double)range / (double)smallScale);
                double largeScaleAngStep = 270.0 / ((double)range / (double)largeScale);
                // Halves the tick count and doubles the step until it fits. With range 1000 and
                // SmallScale 1: 1001 → 501 → 251 → 126 → 63 ticks, one every 16 units.
                while (smallPoints > maxSmallScalePoints)
                {
                    smallPoints = (smallPoints - 1) / 2 + 1;
                    smallDiv *= 2;
                }
                while (largePoints > maxLargeScalePoints)
                {
                    largePoints = (largePoints - 1) / 2 + 1;
                    largeDiv *= 2;
                }

                for (int i = 0; i < smallPoints; i++)
                {
                    drawScaleLine(g, center, radius, 0.10, MinPosAngle + smallDiv * i * smallScaleAngStep, Pens.Black);
                }
                using (Pen largePen = new Pen(Color.Black, 2))
                {
                    // The label size is 5% of the face height divided by DpiHelper.RelativeDPI,
                    // keeping the font family and style of the control.
                    using (Font font = new Font(Font.FontFamily, cl.Height * 0.05f / DpiHelper.RelativeDPI, Font.Style))
                    {
                        using (StringFormat scaleFormat = new StringFormat()
                            {
                                Alignment = StringAlignment.Center,
                                LineAlignment = StringAlignment.Center,
                                FormatFlags = StringFormatFlags.NoWrap
                            })
                        {
                            for (int i = 0; i < largePoints; i++)
                            {
                                double currentAngle = MinPosAngle + largeDiv * i * largeScaleAngStep;
                                drawScaleLine(g, center, radius, 0.20, currentAngle, largePen);
                                // Labels follow the same thinning as the large ticks, so with
                                // largeDiv 2 and LargeScale 25 they read minimum, +50, +100 and so
                                // on.
                                decimal scalePoint = this.minimum + (this.largeScale * i * largeDiv);
                                // decimal.ToString uses the current culture, so the decimal
                                // separator follows the UI thread's settings.
                                string label = scalePoint.ToString();
                                // Labels are centred at 70% of the radius, inside the 20%-long
                                // large ticks.
                                PointF scaleTextPos = angularPoint(center, currentAngle, radius * 0.7);
                                g.DrawString(label, font, Brushes.Black, scaleTextPos, scaleFormat);
                            }
                        }
                    }

                    // draw stop pins beyond both ends of the scale
                    float r = (float)(radius * 0.02);
                    // Stop pins: dots at 80% of the radius, 27 degrees past each end of the scale.
                    PointF start = angularPoint(center, MaxPosAngle + 27, radius * 0.8);
                    g.FillEllipse(Brushes.Black, start.X - r, start.Y - r, r * 2, r * 2);
                    start = angularPoint(center, MinPosAngle - 27, radius * 0.8);
                    g.FillEllipse(Brushes.Black, start.X - r, start.Y - r, r * 2, r * 2);
                    // A 2-pixel black rim is drawn last, over the edge of the background.
                    g.DrawEllipse(largePen, cl);
                }
                g.Flush();
            }
        }

        #endregion

        #region Overriden base Controle methods

        /// <summary>
        /// Raises the <see cref="SizeChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // If only the position of the square changed and its size matches the cached bitmap, a
            // plain repaint suffices; otherwise the face is rebuilt at the new size.
            calculateBoardRectangle();
            if (boardImage != null && boardImage.Size == boardRectangle.Size)
            {
                this.Invalidate();
            }
            else
            {
                this.InvalidateWithBoard();
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.BackColorChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.InvalidateWithBoard();
        }

        /// <summary>
        /// Raises the <see cref="FontChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.InvalidateWithBoard();
        }

        /// <summary>
        /// Raises the <see cref="SystemColorsChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnSystemColorsChanged(EventArgs e)
        {
            base.OnSystemColorsChanged(e);
            // Only a system BackColor can change here, and that colour is baked into the cached
            // face.
            if (BackColor.IsSystemColor)
            {
                InvalidateWithBoard();
            }
        }

        /// <summary>
        /// OnPaint event 
        /// </summary>
        /// <param name="e">An <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // boardRectangle is empty until the first size change, so the first paint computes it.
            if (boardRectangle.IsEmpty)
            {
                calculateBoardRectangle();
            }
            // Boards of 5 pixels or less per side are not drawn; in design mode only the dashed
            // outline appears.
            if (boardRectangle.Width > 5 && boardRectangle.Height > 5)
            {
                if (boardImage == null) // board bitmap is invalid
                {
                    drawBoard();
                }
                // The bitmap already has the board's size and is drawn unscaled at the board's
                // position.
                g.DrawImageUnscaledAndClipped(boardImage, boardRectangle);


                g.SmoothingMode = SmoothingMode.AntiAlias;

                // calculate angle for pointer
                double angle = (double)(this.value - this.minimum) / (double)(this.maximum - this.minimum) * (MaxPosAngle - MinPosAngle) + MinPosAngle;
                // The clamp keeps out-of-range values at the stop pins: 99 becomes 70, and -20
                // (which maps to -279) becomes -250.
                angle = Math.Max(absoluteMinAngle, Math.Min(absoluteMaxAngle, angle));

                PointF center = new PointF((float)(boardRectangle.Left + boardRectangle.Width * 0.5 - 0.5), (float)(boardRectangle.Top + boardRectangle.Height * 0.5 - 0.5));
                double radius = Math.Min(boardRectangle.Width, boardRectangle.Height) * 0.5;
                // The triangle's tip reaches 90% of the radius, its base spans 15% of the radius
                // on either side of the centre, and the dark grey hub covers the base with 18%.
                double r = radius * 0.90;
                double r1 = radius * 0.15;
                float d = (float)(radius * 0.18);

                // Draw pointer and circle for pointer arbor

                using (GraphicsPath pointer = new GraphicsPath())
                {
                    pointer.AddPolygon(new PointF[] {
                        angularPoint(center, angle, r),
                        angularPoint(center, angle + 90, r1),
                        angularPoint(center, angle - 90, r1)});
                    g.FillPath(Brushes.Black, pointer);
                    g.FillEllipse(Brushes.DarkGray, center.X - d, center.Y - d, d * 2, d * 2);
                }
            }
            // At design time a dashed outline marks the control's full bounds, which can be larger
            // than the round face.
            if (DesignMode && Width > 0 && Height > 0)
            {
                g.SmoothingMode = SmoothingMode.Default;
                using (Pen pen = new Pen(SystemColors.ControlText, 1))
                {
                    pen.DashStyle = DashStyle.Dash;
                    g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }

        /// <summary>
        /// Releases the cached board image.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The cached face is a GDI+ bitmap and is released with the control.
            if (disposing && boardImage != null)
            {
                boardImage.Dispose();
                boardImage = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
