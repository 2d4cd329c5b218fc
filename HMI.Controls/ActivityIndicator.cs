/*
 * Draws an animated status indicator in one of two modes: a ring of eight dots whose brightness
 * sweeps around the circle, or one frame of a horizontal strip of 128-pixel images from the
 * Recording resource. A 30 ms WinForms timer only invalidates the control. Each OnPaint reads
 * Environment.TickCount and picks the frame from elapsed time, so a slow or irregular timer does
 * not change the animation speed. Setting Active resets the animation clock and starts or stops
 * the timer. A program control service obtained through IServiceConsumer can also stop or restart
 * the timer when program execution changes, and in design mode a static frame is painted instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using HMI.Controls.Properties;

namespace HMI.Controls
{
    /// <summary>
    /// Control that visualizes busy or recording state.
    /// </summary>
    [LocalizedDescriptionAttribute("ActivityIndicator.Desc")]
    [ToolboxBitmap(typeof(ActivityIndicator), "SpinWait.png")]
    [DefaultProperty("Active")]
    public class ActivityIndicator : Control, IServiceConsumer
    {
        /// <summary>
        /// Enumeration of possible activity indicator modes.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Circle with 8 dots, with one dot in bold color.
            /// </summary>
            Busy,
            /// <summary>
            /// Solid red circle - classic web video playback icon.
            /// </summary>
            Recording
        }

        /// <summary>
        /// Revolutions per second of the busy ring. The recording animation also divides elapsed
        /// milliseconds by it, so a 1400 ms cycle maps onto a 0..999 timeline.
        /// </summary>
        private const double animationSpeed = 1.4;
        private const int dotsCount = 8;
        private const float dotRadiusFactor = 0.113f;
        /// <summary>
        /// Exclusive upper bounds, on that scaled 0..999 timeline, of frames 0 to 6 of the
        /// recording strip; a time at or past the last entry selects frame 7.
        /// </summary>
        private static readonly int[] recordingAnimationFrameEndTimes = new int[] { 455, 470, 485, 500, 955, 970, 985 };

        private bool animationActive;
        /// <summary>
        /// Fraction of a full turn, kept in [0,1), that the brightest dot of the busy ring has
        /// reached.
        /// </summary>
        private double animationPos;
        /// <summary>
        /// TickCount when the busy position was last advanced, or when Active last became true; the
        /// recording cycle is measured from it.
        /// </summary>
        private long lastAnimationTime;
        private readonly Image recordingImage = Resources.Recording;
        private Timer animationTimer;
        private Mode mode;
        private IProgramControlService programControlService;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityIndicator"/> class.
        /// </summary>
        public ActivityIndicator()
        {
            // Goes through the clamping MinimumSize setter below, so the control never shrinks
            // under 6x6 pixels.
            this.MinimumSize = new Size(6, 6);
            this.DoubleBuffered = true;
            // All painting goes through OnPaint into an off-screen buffer, the whole control
            // repaints on resize, BackColor may be transparent and the control cannot take focus.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ContainerControl, false);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.Selectable, false);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            // The timer is only created here; Active starts it, and its Tick handler does nothing
            // but invalidate.
            this.animationTimer = new Timer();
            this.animationTimer.Interval = 30;
            this.animationTimer.Tick += new EventHandler(animationTimer_Tick);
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
                return new Size(27, 27);
            }
        }

        /// <summary>
        /// The minimum size of the control.
        /// </summary>
        [DefaultValue(typeof(Size), "6, 6")]
        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                // Each dimension is clamped separately, so a request of 2x10 is stored as 6x10.
                base.MinimumSize = new Size(Math.Max(6, value.Width), Math.Max(6, value.Height));
            }
        }

        /// <summary>
        /// Gets or sets the text associated with this control.
        /// </summary>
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
        /// Gets or sets the font of the control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the animation plays.
        /// </summary>
        /// <value><c>true</c> if animation plays; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescriptionAttribute("ActivityIndicator.ActiveDesc")]
        public bool Active
        {
            get { return this.animationActive; }
            set
            {
                // Re-assigning the current value is a no-op, so it neither restarts the animation
                // nor forces a repaint.
                if (this.animationActive != value)
                {
                    this.animationActive = value;
                    if (this.animationActive)
                    {
                        // Starting from position 0 with a fresh timestamp makes the first busy
                        // frame begin at the first dot, instead of jumping ahead by the whole time
                        // the indicator was idle.
                        this.animationPos = 0;
                        this.lastAnimationTime = Environment.TickCount;
                    }
                    // In design mode the timer stays stopped; OnPaint still draws one static frame
                    // there.
                    if (this.animationActive && !DesignMode)
                        this.animationTimer.Start();
                    else
                        this.animationTimer.Stop();
                    // Repaints at once, so switching off removes the indicator immediately:
                    // OnPaint then skips both animations.
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the display mode.
        /// </summary>
        /// <value>The indicator mode.</value>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [DefaultValue(Mode.Busy)]
        [LocalizedDescriptionAttribute("ActivityIndicator.IndicatorModeDesc")]
        public Mode IndicatorMode
        {
            get { return this.mode; }
            set
            {
                if (this.mode != value)
                {
                    this.mode = value;
                    this.Invalidate();
                }
            }
        }


        #endregion

        #region Private Methods

        private void animationTimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer when nothing should animate, including when ProgramStateChanged
            // started it while Active was false.
            if (!animationActive || this.DesignMode)
            {
                this.animationTimer.Stop();
                return;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Advances animationPos by the time since the previous call, then fills eight dots around
        /// the centre, each blended from BackColor to ForeColor by its distance behind
        /// animationPos.
        /// </summary>
        private void DrawBusyAnimation(Graphics g)
        {
            if (!DesignMode)
            {
                long currentTime = Environment.TickCount;
                long timeDelta = currentTime - lastAnimationTime;
                lastAnimationTime = currentTime;
                // Environment.TickCount is an int that wraps around, so the difference can be
                // negative once. That frame is skipped, and the stored timestamp still moves on so
                // the next frame is correct.
                if (timeDelta > 0)
                {
                    // At 1.4 turns per second a 30 ms gap advances the position by 30 * 1.4 / 1000
                    // = 0.042 of a turn.
                    animationPos += timeDelta * animationSpeed / 1000;
                    // Keeps only the fractional part, so 1.03 becomes 0.03 and the ring wraps
                    // around.
                    animationPos -= Math.Truncate(animationPos);
                }
            }

            Color background = this.BackColor;
            Color foreground = this.ForeColor;
            double angle = 0;
            // For a 27x27 control: r = 27 * 0.113 ≈ 3.05, cx = cy = 13.5, offset = 13.5 - 3.05 - 1
            // ≈ 9.45, so every dot stays one pixel inside the shorter side.
            float r = Math.Min(ClientRectangle.Width, ClientRectangle.Height) * dotRadiusFactor;
            float cx = ClientRectangle.Width * 0.5f;
            float cy = ClientRectangle.Height * 0.5f;
            float offset = Math.Min(cx, cy) - r - 1;

            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            for (int n = 0; n < dotsCount; n++)
            {
                // angle is a fraction of a turn. Dot 0 sits right of the centre, and because
                // screen y grows downward, each following dot lies 45 degrees further clockwise.
                float dotX = (float)(Math.Cos(angle * Math.PI * 2) * offset + cx);
                float dotY = (float)(Math.Sin(angle * Math.PI * 2) * offset + cy);
                // d is how far the dot lies ahead of animationPos, wrapped into (0,1]. A dot
                // exactly at the position gets 0, which becomes 1 (full ForeColor); dots just
                // ahead get values near 0 (nearly BackColor).
                double d = angle - animationPos;
                while (d <= 0)
                    d++;
                // Squaring the weight makes the trail fade quickly: a dot half a turn away gets
                // 0.25 of ForeColor.
                d *= d;
                double r1 = 1 - d;
                // The three-argument FromArgb gives an opaque colour. Each channel stays within
                // 0..255 because the weights d and 1 - d add up to 1.
                using (Brush brush = new SolidBrush(Color.FromArgb(
                    (int)(r1 * background.R + d * foreground.R),
                    (int)(r1 * background.G + d * foreground.G),
                    (int)(r1 * background.B + d * foreground.B))))
                {
                    g.FillEllipse(brush, dotX - r, dotY - r, r * 2, r * 2);
                }
                angle += 1.0 / dotsCount;
            }
        }

        /// <summary>
        /// Selects one 128x128 frame from the recording strip by elapsed time and draws it scaled
        /// into a centred square. In design mode frame 0 is drawn.
        /// </summary>
        private void DrawRecordingAnimation(Graphics g)
        {
            int frameNo = 0;
            if (!DesignMode)
            {
                // For example, 700 ms after lastAnimationTime: 700 % 1400 = 700, then 700 / 1.4 =
                // 500. The first bound above 500 is 955 at index 4, so frame 4 is drawn.
                int timeMod = (int)(Environment.TickCount - lastAnimationTime) % 1400;
                timeMod = (int)(timeMod / animationSpeed);
                // Frame 7 is the default when the time is at or past every bound (985..999).
                frameNo = recordingAnimationFrameEndTimes.Length;
                for (int i = 0; i < recordingAnimationFrameEndTimes.Length; i++)
                {
                    if (timeMod < recordingAnimationFrameEndTimes[i])
                    {
                        frameNo = i;
                        break;
                    }
                }
            }
            // Frames lie side by side, so frame n starts at x = n * 128 in the strip.
            Rectangle source = new Rectangle(frameNo * 128, 0, 128, 128);

            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle destination;
            // A non-square control gets a centred square of its shorter side; 40x27 becomes (6, 0,
            // 27, 27).
            if (ClientRectangle.Width == ClientRectangle.Height)
            {
                destination = ClientRectangle;
            }
            else
            {
                int size = Math.Min(ClientRectangle.Width, ClientRectangle.Height);
                if (ClientRectangle.Width > ClientRectangle.Height)
                {
                    destination = new Rectangle((ClientRectangle.Width - ClientRectangle.Height) / 2, 0, size, size);
                }
                else
                {
                    destination = new Rectangle(0, (ClientRectangle.Height - ClientRectangle.Width) / 2, size, size);
                }
            }
            g.DrawImage(recordingImage, destination, source, GraphicsUnit.Pixel);
        }

        #endregion

        #region Overriden base Controle methods

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Outside design mode nothing is drawn while inactive, so only the background shows.
            if (animationActive || DesignMode)
            {
                switch (mode)
                {
                    case Mode.Busy:
                        this.DrawBusyAnimation(e.Graphics);
                        break;
                    case Mode.Recording:
                        this.DrawRecordingAnimation(e.Graphics);
                        break;
                }
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.PaintBackground"/> event.
        /// </summary>
        /// <param name="pevent">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // The timer is disabled while the base background is painted and re-enabled
            // afterwards, even if painting throws, but only if it was running before.
            bool timerRunning = animationTimer.Enabled;
            if (timerRunning)
                animationTimer.Stop();
            try
            {
                base.OnPaintBackground(pevent);
            }
            finally
            {
                if (timerRunning)
                    animationTimer.Start();
            }
        }

        /// <summary>
        /// Releases the animation timer and leaves the host's program state event.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Leaves the ProgramStateChanged event of the service that was subscribed to. A new
            // delegate for the same instance method compares equal, so -= removes the earlier
            // subscription.
            if (disposing)
            {
                animationTimer.Dispose();
                if (programControlService != null)
                    programControlService.ProgramStateChanged -= new ProgramStateChangedEventHandler(ProgramStateChanged);
            }
            base.Dispose(disposing);
        }

        #endregion

        #region IServiceConsumer Members

        /// <summary>
        /// Looks up the program control service and, if present, remembers it for Dispose and
        /// subscribes to its state changes. A null result leaves any earlier service in place.
        /// </summary>
        void IServiceConsumer.SetHMIServiceProvider(IServiceProvider provider)
        {
            IProgramControlService service = (IProgramControlService)provider.GetService(typeof(IProgramControlService));
            if (service != null)
            {
                programControlService = service;
                service.ProgramStateChanged += new ProgramStateChangedEventHandler(ProgramStateChanged);
            }
        }

        private void ProgramStateChanged(object sender, ProgramStateChangedEventArgs e)
        {
            // Only touches the timer: it stops when execution stops and restarts when execution
            // resumes outside design mode. The next tick stops it again if Active is false.
            if (!e.IsExecuting && animationTimer.Enabled)
            {
                animationTimer.Stop();
            }
            else if (e.IsExecuting && !animationTimer.Enabled && !DesignMode)
            {
                animationTimer.Start();
            }
        }
        #endregion
    }
}
