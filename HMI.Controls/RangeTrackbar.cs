/*
 * Builds a range slider from three child controls: an upper trackbar whose thumb holds T1, a
 * progress strip that shows Value, and a lower trackbar whose thumb holds T2. The outer control
 * keeps the numbers and pushes every change of limits, thresholds or value down into the children.
 * Outside BeginInit/EndInit, it clamps all three into [Minimum, Maximum] and keeps T1 ≤ T2. User
 * input flows the other way: a child trackbar takes its value from the mouse and raises
 * ValueChanged, and the outer handler assigns that value back through T1 or T2, which clamp it and
 * write the result into the child. Both nested controls map values to pixels linearly along the
 * long axis, inset by a margin, and vertical layouts measure from the bottom.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace HMI.Controls
{
    /// <summary>
    /// Implements ISupportInitialize so that designer-generated code can assign properties in any
    /// order between BeginInit and EndInit without the clamping rules rewriting earlier
    /// assignments.
    /// </summary>
    [LocalizedDescription("RangeTrackbar.Desc")]
    [ToolboxBitmap(typeof(RangeTrackbar), "RangeTrackbar.png")]
    public class RangeTrackbar : System.Windows.Forms.Control, ISupportInitialize
    {
        /// <summary>
        /// The trackbar that holds T1; its scale shows for TickStyle TopLeft or Both, and it draws
        /// the filled track up to its thumb.
        /// </summary>
        private readonly Trackbar upperTrack = new Trackbar();
        /// <summary>
        /// The trackbar that holds T2; the constructor makes it TopPointing, so it draws no filler
        /// and puts its ticks at the near edge.
        /// </summary>
        private readonly Trackbar bottomTrack = new Trackbar();
        /// <summary>
        /// Shows Value as a filled bar between the two trackbars.
        /// </summary>
        private readonly Progress progress = new Progress();

        /// <summary>
        /// Backing fields start at the same defaults the constructor later assigns through the
        /// properties; assigning through the properties is what copies them into the children.
        /// </summary>
        private float t1 = 5;
        private float t2 = 15;
        private float value = 10;
        private float maximum = 20;
        private float minimum;
        private bool t1Visible = true;
        /// <summary>
        /// Set by BeginInit and cleared by EndInit; while true, the T1, T2, Minimum and Maximum
        /// setters store values without clamping.
        /// </summary>
        private bool initializing;
        private bool t2Visible = true;
        private System.Windows.Forms.Orientation orientation;
        private Color progressbarColor = Color.Lime;
        private System.Windows.Forms.TickStyle tickStyle;
        /// <summary>
        /// Null means the trackbars use the system renderer where it is supported; a color switches
        /// both to the custom polygon thumb.
        /// </summary>
        private Color? thumbColor;

        public RangeTrackbar()
        {
            // UserPaint with AllPaintingInWmPaint lets the control paint itself, and
            // SupportsTransparentBackColor allows a transparent BackColor so the parent shows
            // through behind the children.
            SetStyle(System.Windows.Forms.ControlStyles.Opaque, false);
            SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);

            // The children must be added first, because the size below is computed from their
            // heights.
            Init();

            SuspendLayout();

            // The height is the sum of the three stacked children's heights, and the minimum and
            // maximum sizes pin that height while the width may vary.
            int height = upperTrack.Height + bottomTrack.Height + progress.Height;
            Size = new Size(200.Rescale(), height);
            MinimumSize = new Size(20.Rescale(), height);
            MaximumSize = new Size(0, height);

            // Maximum is set before Minimum, and the limits before T1, T2 and Value, so each later
            // value is clamped against final limits; T1 = 5 with t2 still 15 passes the T1 ≤ T2
            // check.
            Maximum = 20;
            Minimum = 0;
            T1 = 5;
            T2 = 15;
            Value = 10;
            T1Visible = true;
            T2Visible = true;
            ProgressBarColor = Color.Lime;
            TickStyle = System.Windows.Forms.TickStyle.Both;
            // Makes the lower trackbar draw an upward-pointing thumb and place its scale ticks at
            // its near edge.
            bottomTrack.TopPointing = true;

            // Handlers are attached after the defaults are set, so the initial assignments raise
            // no T1Changed or T2Changed.
            bottomTrack.ValueChanged += BottomTrack_ValueChanged;
            upperTrack.ValueChanged += UpperTrack_ValueChanged;

            ResumeLayout(true);
        }

        /// <summary>
        /// Lower threshold of the range. Outside initialization, it is clamped to [Minimum,
        /// Maximum] and then capped at T2.
        /// </summary>
        [Browsable(true), HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("RangeTrackbar.T1Desc")]
        [DefaultValue(5f)]
        [HMIStatePort]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        public float T1
        {
            get => t1;
            set
            {
                if (!initializing)
                {
                    // Example: with range 0–20 and T2 = 15, assigning 18 clamps to 18 and is then
                    // capped to 15; assigning -3 becomes 0.
                    t1 = Math.Min(t2, ReduceToRange(value)); 
                } 
                else
                {
                    t1 = value;
                }

                // Writes the clamped result back into the child. When it differs from what the
                // child had, the child's Value setter clears its pressed flag, which ends a drag
                // that went past T2.
                upperTrack.Value = t1;
                // Passing true also invalidates the children, so the trackbar repaints its thumb.
                Invalidate(true);
            }
        }

        /// <summary>
        /// Upper threshold of the range. Outside initialization, it is clamped to [Minimum,
        /// Maximum] and then raised to at least T1.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("RangeTrackbar.T2Desc")]
        [DefaultValue(15f)]
        [HMIStatePort]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        public float T2
        {
            get => t2;
            set
            {
                if (!initializing)
                {
                    // Example: with T1 = 5, assigning 2 gives max(5, 2) = 5, so the two thumbs can
                    // meet but never cross.
                    t2 = Math.Max(t1, ReduceToRange(value)); 
                } 
                else
                {
                    t2 = value;
                }

                bottomTrack.Value = t2;
                Invalidate(true);
            }
        }

        /// <summary>
        /// The measured value shown by the progress strip; it is always clamped to [Minimum,
        /// Maximum], even during initialization, and does not interact with T1 or T2.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("RangeTrackbar.ValueDesc")]
        [DefaultValue(10f)]
        [HMIStatePort]
        [HMIPortProperty(HMIPortDirection.Input)]
        public float Value
        {
            get => value;
            set
            {
                this.value = ReduceToRange(value);
                progress.Value = this.value;
                Invalidate(true);
            }
        }

        /// <summary>
        /// Shows or hides the T1 trackbar; a hidden child keeps its value and still constrains T2.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("RangeTrackbar.T1VisibleDesc")]
        [DefaultValue(true)]
        [HMIStatePort]
        public bool T1Visible
        {
            get => t1Visible;
            set
            {
                t1Visible = value;
                upperTrack.Visible = value;
                upperTrack.Invalidate();
            }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("RangeTrackbar.T2VisibleDesc")]
        [DefaultValue(true)]
        [HMIStatePort]
        public bool T2Visible
        {
            get => t2Visible;
            set
            {
                t2Visible = value;
                bottomTrack.Visible = value;
                bottomTrack.Invalidate();
            }
        }

        /// <summary>
        /// Base color of the progress fill; the progress strip derives a slightly darker gradient
        /// partner from it when painting.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("RangeTrackbar.ProgressBarColorDesc")]
        [DefaultValue(typeof(Color), "Lime")]
        [HMIStatePort]
        public Color ProgressBarColor
        {
            get => progressbarColor;
            set
            {
                progressbarColor = value;
                progress.Color = progressbarColor;
                progress.Invalidate();
            }
        }

        /// <summary>
        /// Lower limit shared by all three children.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("RangeTrackbar.MinimumDesc")]
        [DefaultValue(0f)]
        [HMIStatePort]
        public float Minimum
        {
            get => minimum;
            set
            {
                // The new limit is copied into every child before any check, so the children
                // always agree with the outer control even during initialization.
                minimum = value;
                upperTrack.Minimum = value;
                bottomTrack.Minimum = value;
                progress.Minimum = value;

                if (!initializing)
                {
                    // Raising Minimum above Maximum drags Maximum up with it. Example: with range
                    // 0–20, setting Minimum to 25 makes both limits 25, and T1, T2 and Value all
                    // collapse to 25.
                    if (minimum > maximum)
                    {
                        maximum = value;
                        upperTrack.Maximum = value;
                        bottomTrack.Maximum = value;
                        progress.Maximum = value;
                    }

                    // Re-clamps each stored number against the new limits and copies it to its
                    // child; no change events are raised.
                    t1 = ReduceToRange(t1);
                    upperTrack.Value = t1;
                    t2 = ReduceToRange(t2);
                    bottomTrack.Value = t2;
                    this.value = ReduceToRange(this.value);
                    progress.Value = this.value;
                }

                Invalidate(true);
            }
        }

        /// <summary>
        /// Upper limit shared by all three children; it mirrors Minimum, and a value below Minimum
        /// pulls Minimum down to it.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("RangeTrackbar.MaximumDesc")]
        [DefaultValue(20f)]
        [HMIStatePort]
        public float Maximum
        {
            get => maximum;
            set
            {
                maximum = value;
                upperTrack.Maximum = value;
                bottomTrack.Maximum = value;
                progress.Maximum = value;

                if (!initializing)
                {
                    if (maximum < minimum)
                    {
                        minimum = value;
                        upperTrack.Minimum = value;
                        bottomTrack.Minimum = value;
                        progress.Minimum = value;
                    }

                    // Same re-clamp as in Minimum, so each stored number stays inside the new
                    // range.
                    t1 = ReduceToRange(t1);
                    upperTrack.Value = t1;
                    t2 = ReduceToRange(t2);
                    bottomTrack.Value = t2;
                    this.value = ReduceToRange(this.value);
                    progress.Value = this.value;
                }

                Invalidate(true);
            }
        }

        /// <summary>
        /// Switches between a horizontal and a vertical layout; the children resize their
        /// thickness, and the outer control fixes its cross-axis extent to their sum.
        /// </summary>
        [DefaultValue(System.Windows.Forms.Orientation.Horizontal)]
        [Category("Design")]
        [LocalizedDescription("RangeTrackbar.OrientationDesc")]
        public System.Windows.Forms.Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;

                // Layout is suspended while the children's thickness, the size limits and the
                // docking all change, so they are laid out once at ResumeLayout.
                SuspendLayout();
                bottomTrack.Orientation = value;
                progress.Orientation = value;
                upperTrack.Orientation = value;
                // Each child's Orientation setter sets its Height or Width to its own thickness,
                // so the sums below read values that were just updated.
                if (orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    int height = (upperTrack.Height + bottomTrack.Height) + progress.Height;
                    MinimumSize = new Size(20.Rescale(), height);
                    MaximumSize = new Size(0, height);
                    Size = new Size(200.Rescale(), height);
                }
                else
                {
                    int width = (upperTrack.Width + bottomTrack.Width) + progress.Width;
                    MinimumSize = new Size(width, 20.Rescale());
                    MaximumSize = new Size(width, 0);
                    Size = new Size(width, 200.Rescale());
                }

                // Horizontal stacks the children top to bottom and vertical stacks them left to
                // right, both in the order they were added.
                if (orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    bottomTrack.Dock = DockStyle.Top;
                    progress.Dock = DockStyle.Top;
                    upperTrack.Dock = DockStyle.Top;
                }
                else
                {
                    bottomTrack.Dock = DockStyle.Left;
                    progress.Dock = DockStyle.Left;
                    upperTrack.Dock = DockStyle.Left;
                }

                ResumeLayout(true);
                this.Invalidate(true);
            }
        }

        /// <summary>
        /// Maps the standard tick styles onto the two trackbars: TopLeft shows the T1 trackbar's
        /// scale, BottomRight shows the T2 trackbar's scale, Both shows both scales and None hides
        /// them.
        /// </summary>
        [HMIBrowsable(true)]
        [DefaultValue(System.Windows.Forms.TickStyle.Both)]
        [LocalizedDescription("RangeTrackbar.TickStyle")]
        [Category("Appearance")]
        public System.Windows.Forms.TickStyle TickStyle
        {
            get => tickStyle;
            set
            {
                tickStyle = value;

                switch (tickStyle)
                {
                    case System.Windows.Forms.TickStyle.None:
                        upperTrack.ScaleVisible = false;
                        bottomTrack.ScaleVisible = false;
                        break;
                    case System.Windows.Forms.TickStyle.TopLeft:
                        upperTrack.ScaleVisible = true;
                        bottomTrack.ScaleVisible = false;
                        break;
                    case System.Windows.Forms.TickStyle.BottomRight:
                        upperTrack.ScaleVisible = false;
                        bottomTrack.ScaleVisible = true;
                        break;
                    case System.Windows.Forms.TickStyle.Both:
                        upperTrack.ScaleVisible = true;
                        bottomTrack.ScaleVisible = true;
                        break;
                    // Any value outside the four defined enum members is rejected, and the field
                    // keeps the rejected value because it was assigned first.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                Invalidate(true);
            }
        }

        /// <summary>
        /// Re-declared only to carry the HMI attributes; it forwards to the base property. The
        /// child trackbars read Enabled to draw a disabled thumb and ignore the mouse, and the
        /// progress strip switches to light colors.
        /// </summary>
        [HMIBrowsable(true)]
        [HMIPortProperty(HMIPortDirection.Input)]
        public new bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Not null gives both thumbs the same solid color through the custom renderer; null
        /// returns both to the system renderer.
        /// </summary>
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("RangeTrackbar.ThumbColor")]
        public Color? ThumbColor
        {
            get => thumbColor;
            set
            {
                thumbColor = value;
                if (thumbColor != null)
                {
                    bottomTrack.UseCustomRenderer = true;
                    upperTrack.UseCustomRenderer = true;
                    bottomTrack.CustomThumbColor = (Color)thumbColor;
                    upperTrack.CustomThumbColor = (Color)thumbColor;
                } else
                {
                    // The custom brush is kept, so it is used again if the system renderer is
                    // unavailable.
                    bottomTrack.UseCustomRenderer = false;
                    upperTrack.UseCustomRenderer = false;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Image, color, font, text and size-limit members that the control does not use are hidden
        /// from the designer and are not serialized.
        /// </summary>
        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image BackgroundImage { get; set; }

        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override System.Windows.Forms.ImageLayout BackgroundImageLayout { get; set; }

        /// <summary>
        /// Raised only after a user changes a thumb; assigning T1 or T2 in code raises neither
        /// event.
        /// </summary>
        public event EventHandler T1Changed;
        public event EventHandler T2Changed;

        /// <summary>
        /// Runs when the user moves the T1 thumb. Going through the T1 property clamps the child's
        /// raw mouse value and pushes the result back into the child before listeners are told.
        /// </summary>
        private void UpperTrack_ValueChanged(object sender, EventArgs e)
        {
            T1 = upperTrack.Value;
            T1Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The same path as the T1 handler, applied to the T2 thumb.
        /// </summary>
        private void BottomTrack_ValueChanged(object sender, EventArgs e)
        {
            T2 = bottomTrack.Value;
            T2Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clamps a value to [Minimum, Maximum]. Example: with range 0–20, 25 becomes 20 and -1
        /// becomes 0.
        /// </summary>
        private float ReduceToRange(float valueToReduce)
        {
            return Math.Min(Maximum, Math.Max(Minimum, valueToReduce));
        }

        /// <summary>
        /// Docks all three children to the top and adds them to Controls; the Orientation setter
        /// later re-docks them when the layout changes.
        /// </summary>
        private void Init()
        {
            upperTrack.Dock = System.Windows.Forms.DockStyle.Top;
            progress.Dock = System.Windows.Forms.DockStyle.Top;
            bottomTrack.Dock = System.Windows.Forms.DockStyle.Top;

            Controls.Add(bottomTrack);
            Controls.Add(progress);
            Controls.Add(upperTrack);
        }

        /// <summary>
        /// Besides the base disposal, explicitly disposes the progress strip, which also releases
        /// its gradient brush.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            progress?.Dispose();
        }

        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override System.Drawing.Color ForeColor { get => base.ForeColor; set => base.ForeColor = value; }

        /// <summary>
        /// Starts a window in which T1, T2, Minimum and Maximum are stored as given; EndInit only
        /// clears the flag and does not re-clamp what was stored.
        /// </summary>
        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
        }

        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override System.Drawing.Font Font { get => base.Font; set => base.Font = value; }

        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text { get => base.Text; set => base.Text = value; }

        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Size MinimumSize { get; set; }

        [Browsable(false)]
        [HMIBrowsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Size MaximumSize { get; set; }

        /// <summary>
        /// A single-thumb slider. It converts between values and pixel positions along its long
        /// axis, draws an optional tick scale and a filled track, and reports user drags and clicks
        /// through ValueChanged.
        /// </summary>
        private class Trackbar : System.Windows.Forms.Control
        {
            /// <summary>
            /// Set on mouse down and cleared whenever Value, Minimum or Maximum is changed by the
            /// owner; drags and clicks only change the value while it is set.
            /// </summary>
            private bool buttonPressed;
            /// <summary>
            /// True while the pointer is within half a margin of the thumb center; it draws the
            /// thumb in the Hot state.
            /// </summary>
            private bool selected;
            /// <summary>
            /// Thumb thickness along the long axis, forced to be odd, and also the total inset of
            /// the two ends of the value-to-pixel mapping.
            /// </summary>
            private readonly int margin;
            /// <summary>
            /// The control's thickness across the long axis, which is also the thumb's length.
            /// </summary>
            private readonly int size;
            private System.Windows.Forms.Orientation orientation;
            private float minimum;
            private float value;
            private float maximum;
            private bool useCustomRenderer;
            private Color customThumbColor;
            /// <summary>
            /// Solid brush for the custom thumb, rebuilt each time CustomThumbColor is assigned and
            /// disposed together with the control.
            /// </summary>
            private Brush thumbBrush;

            /// <summary>
            /// Used by the owner to set the value. It neither raises ValueChanged nor repaints; the
            /// owner's Invalidate(true) causes the repaint.
            /// </summary>
            public float Value
            {
                get => value;
                set
                {
                    if (this.value == value)
                    {
                        return;
                    }

                    this.value = value;
                    // Cancels any drag in progress, so a clamped write-back from the owner stops
                    // further mouse moves from changing the value until the button is pressed
                    // again.
                    buttonPressed = false;
                }
            }

            /// <summary>
            /// Each assignment disposes the previous brush and creates a new one.
            /// </summary>
            public Color CustomThumbColor
            { 
                get => customThumbColor;
                set
                {
                    thumbBrush?.Dispose();
                    thumbBrush = new SolidBrush(value);
                    customThumbColor = value;
                    Invalidate();
                }
            }

            public bool UseCustomRenderer
            {
                get => useCustomRenderer;
                set
                {
                    useCustomRenderer = value;
                    Invalidate();
                }
            }

            public float Minimum
            {
                get => minimum;
                set
                {
                    if (minimum == value)
                    {
                        return;
                    }

                    minimum = value;
                    // Like Value, a changed limit cancels any drag in progress.
                    buttonPressed = false;
                }
            }

            public float Maximum
            {
                get => maximum;
                set
                {
                    if (maximum == value)
                    {
                        return;
                    }

                    maximum = value;
                    buttonPressed = false;
                }
            }

            public bool ScaleVisible { get; set; }

            public bool TopPointing { get; set; }

            /// <summary>
            /// Only the thickness follows the orientation; the long axis is left for docking to
            /// size.
            /// </summary>
            public System.Windows.Forms.Orientation Orientation
            {
                get => orientation;
                set
                {
                    orientation = value;
                    if (orientation == System.Windows.Forms.Orientation.Horizontal)
                    {
                        Height = size;
                    }
                    else
                    {
                        Width = size;
                    }
                }
            }

            /// <summary>
            /// Raised after a mouse drag or click has written a new value into the backing field
            /// directly, which bypasses the Value setter and keeps the pressed flag.
            /// </summary>
            public event EventHandler ValueChanged;

            public Trackbar()
            {
                // Runs the CustomThumbColor setter once so thumbBrush exists before any custom
                // rendering.
                CustomThumbColor = customThumbColor;

                margin = 10.Rescale();
                size = 20.Rescale();
                
                // Integer halving and doubling then adding 1 makes the margin odd, so the thumb
                // has equal halves around a center pixel. Example: 10 becomes 11, and 15 stays 15.
                margin = margin / 2 * 2 + 1;

                Height = size;

                DoubleBuffered = true;
            }

            /// <summary>
            /// Paints, in order, the filled track, the optional scale and the thumb, so the thumb
            /// ends up on top.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (!Visible)
                {
                    return;
                }

                // The filled track is only drawn when not TopPointing.
                DrawFiller(e, SystemBrushes.ControlLight);

                if (ScaleVisible)
                {
                    DrawScale(e, SystemBrushes.ControlDark);
                }
                DrawThumb(e);
            }

            /// <summary>
            /// Places a thumb that is margin wide and size long, centered on the value's pixel
            /// position.
            /// </summary>
            private void DrawThumb(PaintEventArgs e)
            {
                var x = GetXFromValue(Value);

                var state = TrackBarThumbState.Normal;

                if (selected)
                {
                    state = TrackBarThumbState.Hot;
                }

                // Checked after the hover test, so a disabled thumb never shows as Hot.
                if (!Enabled)
                {
                    state = TrackBarThumbState.Disabled;
                }

                var thumbBounds = new Rectangle((int)x - (margin / 2), 0, margin, size);

                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    thumbBounds = new Rectangle(0, (int)x - (margin / 2), size, margin);
                }

                // With equal limits, GetXFromValue divides by a zero span, so the thumb is pinned
                // to the start of the control instead.
                if (Minimum == Maximum)
                {
                    thumbBounds = new Rectangle(0, 0, margin, size);

                    if (orientation == System.Windows.Forms.Orientation.Vertical)
                    {
                        thumbBounds = new Rectangle(0, 0, size, margin);
                    }
                }

                DrawThumbElement(e, thumbBounds, this.TopPointing, orientation, state);
            }

            /// <summary>
            /// Draws the thumb in the direction that matches the orientation and TopPointing, using
            /// the system trackbar renderer when it can.
            /// </summary>
            private void DrawThumbElement(PaintEventArgs e, Rectangle position, bool isTopPointing, System.Windows.Forms.Orientation orientation, System.Windows.Forms.VisualStyles.TrackBarThumbState state)
            {
                // Falls back to the custom polygon when visual styles are unsupported, as well as
                // when a custom color was requested.
                if (!System.Windows.Forms.TrackBarRenderer.IsSupported || useCustomRenderer)
                {
                    RenderCustomThumb(e.Graphics, position, orientation, isTopPointing);
                    return;
                }

                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    if (isTopPointing)
                    {
                        System.Windows.Forms.TrackBarRenderer.DrawLeftPointingThumb(e.Graphics, position, state);
                    }
                    else
                    {
                        System.Windows.Forms.TrackBarRenderer.DrawRightPointingThumb(e.Graphics, position, state);
                    }
                }
                else
                {
                    if (isTopPointing)
                    {
                        System.Windows.Forms.TrackBarRenderer.DrawTopPointingThumb(e.Graphics, position, state);
                    }
                    else
                    {
                        System.Windows.Forms.TrackBarRenderer.DrawBottomPointingThumb(e.Graphics, position, state);
                    }
                }
            }

            /// <summary>
            /// Draws a five-point shape with a peak at the top center, shoulders at a quarter of
            /// the height, and a flat base, then rotates it about its center to suit the
            /// orientation and pointing direction.
            /// </summary>
            private void RenderCustomThumb(Graphics g, Rectangle position, System.Windows.Forms.Orientation orientation, bool top)
            {
                var width = position.Width;
                // Two pixels of the height are left unused by the shape.
                var height = position.Height - 2;
                var x = position.X;
                var y = position.Y;
                var shapeHeight = height / 4;
                // Integer division here and in shapeHeight rounds the center point and the
                // shoulder depth down to whole pixels.
                var centerPoint = new PointF(x + width / 2, y + height / 2);

                // Anti-aliasing is switched on only for this fill and then restored, so the other
                // painting code keeps the graphics object's previous mode.
                var oldSmoothing = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using (var path = new GraphicsPath())
                {
                    var p0 = new PointF(x, y + shapeHeight);
                    var p1 = new PointF(x + width / 2, y);
                    var p2 = new PointF(x + width, y + shapeHeight);
                    var p3 = new PointF(x + width, y + height);
                    var p4 = new Point(x, y + height);

                    var matrix = new Matrix();
                    var rotation = 0;
                    if (Orientation == System.Windows.Forms.Orientation.Vertical)
                    {
                        rotation = 90;
                    }

                    // The unrotated shape points up. Vertical adds 90 degrees, and not TopPointing
                    // adds a further 180 degrees.
                    if (!TopPointing)
                    {
                        rotation += 180;
                    }

                    if (rotation != 0)
                    {
                        matrix.RotateAt(rotation, centerPoint);
                    }

                    path.AddPolygon(new[] { p0, p1, p2, p3, p4 });
                    path.Transform(matrix);
                    matrix.Dispose();
                    g.FillPath(thumbBrush, path);
                }

                g.SmoothingMode = oldSmoothing;
            }

            /// <summary>
            /// Draws the filled part of the track, from the start of the range to the thumb, as a
            /// bar about a quarter of the thickness, a third of the way in.
            /// </summary>
            private void DrawFiller(PaintEventArgs e, Brush brush)
            {
                if (TopPointing)
                {
                    return;
                }

                float halfMargin;
                float top;
                float width;
                float height;

                // Horizontal runs from half a margin to the thumb center, less half a margin.
                // Vertical runs from the thumb's position to the bottom edge, because values grow
                // upward.
                if (orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    halfMargin = margin / 2;
                    top = Height / 3;
                    width = GetXFromValue(Value) - (margin / 2);
                    height = Height / 4;
                }
                else
                {
                    halfMargin = Width / 3;
                    top = GetXFromValue(Value);
                    width = Width / 4;
                    height = Height - GetXFromValue(Value);
                }

                e.Graphics.FillRectangle(brush, halfMargin, top, width, height);
            }

            /// <summary>
            /// Draws a tick for every whole unit of the range. When the ticks would sit less than
            /// one pixel apart, it draws one continuous strip instead.
            /// </summary>
            private void DrawScale(PaintEventArgs e, Brush brush)
            {
                // A zero span would divide by zero below, so a single tick is drawn at the start.
                if (Minimum == Maximum)
                {
                    DrawScaleTick(e, brush, margin / 2);
                    return;
                }

                var length = Width;

                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    length = Height;
                }

                // Example: a width of 200 with a margin of 11 and a range of 500 gives 189 / 500 <
                // 1, so one solid strip is drawn; a range of 20 gives about 9.45 pixels per unit,
                // so ticks are drawn.
                if ((length - margin) / (Maximum - Minimum) < 1)
                {
                    var rect = GetScaleTickPosition(GetXFromValue(Minimum));
                    RectangleF pos;

                    if (orientation == System.Windows.Forms.Orientation.Horizontal)
                    {
                        pos = new RectangleF(rect.X, rect.Y, Width - margin, rect.Height);
                    }
                    else
                    {
                        pos = new RectangleF(rect.X, margin / 2, rect.Width, rect.Y);
                    }

                    e.Graphics.FillRectangle(brush, pos);
                }
                else
                {
                    // Counts whole steps from Minimum. Example: a range of 0–20 draws 21 ticks,
                    // and a range of 0–20.5 still draws 21 ticks, because the last step past 20
                    // would exceed the span.
                    var maximumValue = Maximum - Minimum;
                    for (var i = 0; i <= maximumValue; i++)
                    {
                        var tickX = GetXFromValue(Minimum + i);
                        DrawScaleTick(e, brush, tickX);
                    }
                }
            }

            private void DrawScaleTick(PaintEventArgs e, Brush brush, float x)
            {
                var position = GetScaleTickPosition(x);
                e.Graphics.FillRectangle(brush, position);
            }

            /// <summary>
            /// Returns a one-pixel-wide, three-pixel-long tick rectangle centered on the given
            /// position along the long axis.
            /// </summary>
            private RectangleF GetScaleTickPosition(float x)
            {
                float start, end;

                // TopPointing trackbars put ticks at the near edge, from 0 to 3; the others put
                // them at the far edge, in the last four pixels minus one.
                if (TopPointing)
                {
                    start = 0;
                    end = 3;
                }
                else
                {
                    if (orientation == System.Windows.Forms.Orientation.Horizontal)
                    {
                        start = Height - 4;
                        end = Height - 1;
                    }
                    else
                    {
                        start = Width - 4;
                        end = Width - 1;
                    }
                }

                RectangleF position;
                var width = 1;
                if (orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    position = new RectangleF(x, start, width, end - start);
                }
                else
                {
                    position = new RectangleF(start, x, end - start, width);
                }

                return position;
            }

            /// <summary>
            /// Inverse of GetXFromValue. It turns a mouse coordinate into a value, clamped to the
            /// limits.
            /// </summary>
            private float GetValueFromPosition(int pos)
            {
                var length = Width;
                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    // The vertical axis is flipped so that the bottom corresponds to Minimum.
                    pos = Height - pos;
                    length = Height;
                }

                // Example: a width of 200, a margin of 11 and a range of 0–20 at x = 100 give (100
                // - 5.5) / 189 = 0.5, so the value is 10.
                var minMaxFactor = (pos - (margin / 2f)) / (length - margin);
                var amount = Maximum - Minimum;
                var newValue = (minMaxFactor * amount) + Minimum;

                // Positions inside the end insets, or outside the control while dragging, clamp to
                // Minimum or Maximum.
                return Math.Max(Minimum, Math.Min(Maximum, newValue));
            }

            /// <summary>
            /// Maps a value linearly onto the long axis, leaving half a margin at each end so the
            /// thumb stays fully visible.
            /// </summary>
            private float GetXFromValue(float value)
            {
                var size = Width;
                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    size = Height;
                }

                var amount = Maximum - Minimum;
                // margin / 2 is integer division. Example: a width of 200, a margin of 11, a range
                // of 0–20 and a value of 10 give 0.5 × 189 + 5 = 99.5.
                var x = ((value - Minimum) / amount * (size - margin)) + (margin / 2);

                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    // Vertical positions are measured from the bottom, so larger values sit
                    // higher.
                    x = Height - x;
                }

                return x;
            }

            /// <summary>
            /// Picks the mouse coordinate along the long axis.
            /// </summary>
            private int GetPositionPoint(MouseEventArgs e)
            {
                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    return e.Y;
                }

                return e.X;
            }

            /// <summary>
            /// A left click sets the value only while the pressed flag from mouse down is still
            /// set; a write from the owner since the press cancels the click.
            /// </summary>
            protected override void OnMouseClick(MouseEventArgs e)
            {
                if (!Enabled)
                {
                    return;
                }

                if (e.Button != MouseButtons.Left)
                {
                    return;
                }

                if (!buttonPressed)
                {
                    return;
                }

                // Assigns the backing field rather than Value, so the pressed flag survives for
                // further drag updates.
                value = GetValueFromPosition(GetPositionPoint(e));
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Arms dragging and clicking for any button; OnMouseMove and OnMouseClick also require
            /// the left button.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                buttonPressed = true;
            }

            /// <summary>
            /// Updates the hover highlight, and while the left button is held after a press, drags
            /// the value to the pointer.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (!Enabled)
                {
                    return;
                }

                var x = GetXFromValue(Value);
                var position = GetPositionPoint(e);

                // Hover counts within half a margin of the thumb center; the control repaints only
                // when the highlight state actually changes.
                if (Math.Abs(x - position) <= (margin / 2))
                {
                    if (!selected)
                    {
                        selected = true;
                        Invalidate();
                    }
                }
                else
                {
                    if (selected)
                    {
                        selected = false;
                        Invalidate();
                    }
                }

                // Each move raises ValueChanged, so the owner re-clamps the value on every step of
                // the drag.
                if (e.Button == MouseButtons.Left && buttonPressed)
                {
                    value = GetValueFromPosition(position);
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Focus leaving and the mouse leaving both clear the hover highlight.
            /// </summary>
            protected override void OnLeave(EventArgs e)
            {
                base.OnLeave(e);
                if (selected)
                {
                    selected = false;
                    Invalidate();
                }
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                if (selected)
                {
                    selected = false;
                    Invalidate();
                }
            }

            /// <summary>
            /// Releases the thumb brush after the base disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    thumbBrush?.Dispose();
                }
            }
        }

        /// <summary>
        /// A horizontal or vertical bar that is filled in proportion to where Value lies between
        /// Minimum and Maximum, with a gradient based on Color.
        /// </summary>
        private class Progress : System.Windows.Forms.Control
        {
            private Color lastColor = Color.Transparent;
            private System.Windows.Forms.Orientation orientation;
            /// <summary>
            /// Inset from each end and half the bar's thickness; the bar is margin × 2 thick.
            /// </summary>
            private int margin = 5;
            private int size = 12;
            /// <summary>
            /// Rebuilt on every paint for the current bounds and color.
            /// </summary>
            private Brush brush;

            /// <summary>
            /// Plain storage; the owner clamps Value and repaints the strip with Invalidate(true).
            /// </summary>
            public float Value { get; set; }
            public float Minimum { get; set; }
            public float Maximum { get; set; }
            public Color Color { get; internal set; }

            /// <summary>
            /// As with the trackbar, only the thickness follows the orientation.
            /// </summary>
            public System.Windows.Forms.Orientation Orientation
            {
                get => orientation;
                set
                {
                    orientation = value;
                    if (orientation == System.Windows.Forms.Orientation.Horizontal)
                    {
                        Height = size;
                    }
                    else
                    {
                        Width = size;
                    }
                }
            }

            public Progress()
            {
                margin = 5.Rescale();
                size = 12.Rescale();

                DoubleBuffered = true;
                Height = size;
            }

            /// <summary>
            /// Outlines the background bar and then fills part of it, growing from the left edge or
            /// from the bottom edge.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                var range = Maximum - Minimum;
                var valueOffset = Value - Minimum;
                var ratio = valueOffset / range;

                var width = Width;
                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    width = Height;
                }

                // Example: a range of 0–20, a value of 10, a width of 200 and a margin of 5 give
                // 0.5 × 190 - 1 = 94 pixels of fill.
                var fillerSize = (ratio * (width - (margin * 2))) - 1;

                var backRectangle = new Rectangle(margin, 0, Width - margin * 2, margin * 2);
                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    backRectangle = new Rectangle(0, margin, margin * 2, Height - margin * 2);
                }

                // The fill is inset by one pixel from the outline on the start side and the top
                // side.
                var filler = new Rectangle(margin + 1, 1, (int)fillerSize, (margin * 2) - 1);
                if (orientation == System.Windows.Forms.Orientation.Vertical)
                {
                    var fillSize = (int)fillerSize;
                    // Vertical fill is anchored at the bottom inset and extends upward by the fill
                    // size.
                    filler = new Rectangle(1, Height - (margin) - fillSize, (margin * 2) - 1, fillSize);
                }

                // When disabled, both the outline and the fill use the light system color instead
                // of the dark pen and the gradient.
                var drawPen = SystemPens.ControlDarkDark;
                if (!Enabled)
                {
                    drawPen = SystemPens.ControlLightLight;
                }

                BuildBrush(backRectangle, Color);

                e.Graphics.DrawRectangle(drawPen, backRectangle);

                if (!Enabled)
                {
                    e.Graphics.FillRectangle(SystemBrushes.ControlLightLight, filler);
                }
                else
                {
                    if (brush != null)
                    {
                        e.Graphics.FillRectangle(brush, filler);
                    }
                }
            }

            /// <summary>
            /// Creates a vertical gradient from fillColor to a version darkened to 90 per cent,
            /// disposing the brush it replaces.
            /// </summary>
            private void BuildBrush(Rectangle bounds, Color fillColor)
            {
                var factor = 0.9;
                // The three-argument FromArgb makes the darker color fully opaque. Example: Lime
                // (0, 255, 0) becomes (0, 229, 0), because 229.5 is truncated.
                var topColor = Color.FromArgb(
                    (int)(fillColor.R * factor),
                    (int)(fillColor.G * factor),
                    (int)(fillColor.B * factor));

                brush?.Dispose();
                brush = new LinearGradientBrush(bounds, fillColor, topColor, 90.0f);
                lastColor = fillColor;
            }

            /// <summary>
            /// Releases the gradient brush after the base disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    brush?.Dispose();
                }
            }
        }
    }
}
