/*
 * Draws up to eight data series over one shared horizontal domain as a Windows Forms control. The
 * series can be profiles, points, circles, segments, domain marks, ranges or scalars, and the
 * control adds a scaled vertical axis, grid, limit lines, zoom and pan, a scroll bar and a mouse
 * probe tooltip. Callers push data through the SetXxx methods of a ProfileBoxDataSlot, which swaps
 * in a matching primitive handler, caches its domain and asks the parent to invalidate.
 * UpdateProfileState merges the slot domains into zoom, shift and horizontal tick spacing.
 * CalculateLayout splits the client area into rectangles, and PaintAll recomputes state lazily
 * whenever profileLayoutValid is false before painting each region. Mouse, wheel, scroll bar and
 * context menu handlers change sizeMode, manualZoom and manualShift and then rerun the state
 * update or invalidate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace HMI.Controls
{
    /// <summary>
    /// Provides control for displaying profile.
    /// </summary>
    [LocalizedDescription("ProfileBox.Desc")]
    [ToolboxBitmap(typeof(ProfileBox), "ChartIcon.png")]
    public class ProfileBox : Control
    {
        /// <summary>
        /// Maximum length of profile data that can be loaded directly.
        /// After this limit is exceeded <see cref="ProfileBoxDataSlot.DataOverflow"/> flag is set.
        /// </summary>
        public const int MaxProfileLength = 5000000;
        /// <summary>
        /// Maximum array length that can be loaded directly and per item.
        /// After this limit is exceeded <see cref="ProfileBoxDataSlot.DataOverflow"/> flag is set.
        /// </summary>
        private const int MaxArrayLength = 5000;
        /// <summary>
        /// Fixed number of data slots.
        /// </summary>
        private const int NumDataSlots = 8;
        /// <summary>
        /// Maximum axis label width.
        /// </summary>
        private const int ScaleWidth = 60;
        /// <summary>
        /// Upper bound for chartZoom (pixels per raw domain unit); UpdateProfileState may lower it
        /// further through currentMaxZoom for wide domains.
        /// </summary>
        private const double MaxZoom = 4096.0;
        /// <summary>
        /// Lower bound applied to manual zoom, both in Zoom and when default scaling derives zoom
        /// from DomainDefaultLength.
        /// </summary>
        private const double MinZoom = 0.00002;
        /// <summary>
        /// Clamp range for VerticalAxisMin, VerticalAxisMax, DomainStart and DomainDefaultLength,
        /// applied in their setters.
        /// </summary>
        private const decimal ValueLimit = 500000000m;
        /// <summary>
        /// A slot whose handler reports a domain beginning below the negative of this value, or
        /// ending above it, is put into overflow by ProfileBoxDataSlot.Update.
        /// </summary>
        private const double DomainRangeLimit = 50000000000.0;
        /// <summary>
        /// General format with four significant digits; used both to paint axis labels and to
        /// estimate their width, so the estimate matches what is drawn.
        /// </summary>
        private const string ScaleLabelFormat = "G4";

        /// <summary>
        /// Fields storing current layout.
        /// </summary>
        private Rectangle verticalAxisRect;
        /// <summary>
        /// All layout rectangles are rebuilt together by CalculateLayout; PaintAll paints each one
        /// separately so only the regions in the clip rectangle are redrawn.
        /// </summary>
        private Rectangle horizontalAxisRect;
        private Rectangle cornerRect;
        private Rectangle chartAreaRect;
        private Rectangle topPaddingRect;
        private Rectangle rightPaddingRect;
        private Rectangle verticalNameRect;
        private Rectangle horizontalNameRect;
        /// <summary>
        /// Ceiling of the height of the string "0000" in the current Font, set by MeasureFont;
        /// drives axis, name row and tick spacing sizes.
        /// </summary>
        private int fontHeight;
        /// <summary>
        /// Average digit width in pixels (width of "0000" divided by four, rounded up);
        /// GetAxisLabelWidth multiplies a character count by it.
        /// </summary>
        private int fontWidth;
        /// <summary>
        /// Fields used in painting process.
        /// </summary>
        private Color axisColor;
        /// <summary>
        /// Brushes are built lazily from these colors in PaintAll and dropped by ReleaseBrushes
        /// whenever a color property changes.
        /// </summary>
        private Color gridColor;
        private Brush backgroundBrush;
        private Brush axisBrush;
        private Brush gridBrush;
        /// <summary>
        /// Shared by every paint routine; each one overwrites Alignment and LineAlignment before
        /// drawing, so any new drawing code must set both first.
        /// </summary>
        private StringFormat axisTextFormat;

        /// <summary>
        /// The VerticalAxisMin and VerticalAxisMax setters keep verticalMax strictly greater than
        /// verticalMin.
        /// </summary>
        private decimal verticalMax = 100m;
        private decimal verticalMin = 0m;
        /// <summary>
        /// Multiplier from raw data domain units to horizontal axis label units; its setter
        /// replaces magnitudes below 0.0001 with 1, so later divisions by it never see zero.
        /// </summary>
        private decimal domainScale = 1m;
        /// <summary>
        /// Offset added to horizontal labels after scaling; it changes only the labels, not the
        /// position of data.
        /// </summary>
        private decimal domainStart = 0m;
        /// <summary>
        /// Span in label units shown when there is no data, when the data domain is a single point,
        /// and in default manual scaling.
        /// </summary>
        private decimal defaultDomainLength = 100;
        private SizeMode defaultSizeMode = SizeMode.Fit;
        /// <summary>
        /// Label spacing of the vertical axis; zero means no vertical ticks, labels or horizontal
        /// grid lines are drawn.
        /// </summary>
        private decimal verticalScaleStep;
        private SizeMode sizeMode = SizeMode.Fit;
        /// <summary>
        /// While true in a manual mode, UpdateProfileState recomputes manualZoom from
        /// DomainDefaultLength on every pass; any user zoom or fit clears it.
        /// </summary>
        private bool inDefaultScalingMode = false;

        private bool highQualityMode = true;
        private bool enableManualZoomChange = true;
        private bool enableProbe = false;
        /// <summary>
        /// Cleared by InvalidateProfileBox(true); PaintAll calls UpdateProfileState first whenever
        /// this is false.
        /// </summary>
        private bool profileLayoutValid = false;
        /// <summary>
        /// Null means no name row or column is reserved; the name setters store null for blank
        /// input.
        /// </summary>
        private string horizontalName;
        private string verticalName;
        /// <summary>
        /// Union of non-empty slot domains in raw data units, with dataSpan its width, both set by
        /// UpdateProfileState.
        /// </summary>
        private double dataDomainStart;
        private double dataSpan;
        /// <summary>
        /// Pixel width of the whole data domain at chartZoom; in manual modes it can exceed the
        /// visible chart width, which is when panning and the scroll bar become possible.
        /// </summary>
        private int chartWidth;
        /// <summary>
        /// Pixels scrolled from the left edge of the domain, kept between 0 and chartWidth minus
        /// the visible width plus one.
        /// </summary>
        private int chartShift = 0;
        /// <summary>
        /// Shift last requested by the user; UpdateProfileState clamps it into chartShift, so it
        /// survives data changes that alter chartWidth.
        /// </summary>
        private int manualShift = 0;
        /// <summary>
        /// Pixels per raw domain unit currently in effect; equals manualZoom in manual modes and
        /// the fit value otherwise.
        /// </summary>
        private double chartZoom = 1.0;
        private double manualZoom = 1.0;
        private double currentMaxZoom = ProfileBox.MaxZoom;
        /// <summary>
        /// True when at least one slot is in overflow; PaintChart then prints the localized
        /// overflow message.
        /// </summary>
        private bool dataOverflow = false;
        private bool dataEmpty = true;

        /// <summary>
        /// Label value at the left edge of the data domain, that is domainStart plus
        /// dataDomainStart.
        /// </summary>
        private decimal horizontalMin;
        /// <summary>
        /// Spacing of horizontal labels in label units; horizontalScaleSize is the same spacing in
        /// pixels.
        /// </summary>
        private decimal horizontalScaleStep;
        private double horizontalScaleSize;
        private bool scrollBarActive = false;
        /// <summary>
        /// Set while code writes scrollBar properties so scrollBar_ValueChanged ignores those
        /// changes and does not treat them as user scrolling.
        /// </summary>
        private bool updatingScrollBar = false;
        /// <summary>
        /// Created on first need by InitScrollBar and only shown while scrollBarActive is true.
        /// </summary>
        private HScrollBar scrollBar;
        private ContextMenuStrip contextMenu;
        private ToolStripItem zoomInMenuItem;
        private ToolStripItem zoomOutMenuItem;
        private ToolStripItem zoomFitMenuItem;
        private ToolStripItem zoomDefaultMenuItem;
        /// <summary>
        /// True from a left or middle button press inside the chart in a manual mode until release
        /// or capture loss; suppresses the probe while set.
        /// </summary>
        private bool mousePanning;
        /// <summary>
        /// Last known mouse position in client coordinates; Point.Empty means no position, which
        /// hides the probe.
        /// </summary>
        private Point mousePrevPos = Point.Empty;

        /// <summary>
        /// Created lazily by the Limits getter, so it may be null during painting and disposal.
        /// </summary>
        private ProfileBoxLimitsCollection limits;
        private readonly ProfileBoxDataSlot[] dataSlots;

        /// <summary>
        /// Raised whenever verticalMin changes, including when the VerticalAxisMax setter pushes it
        /// down to keep the range valid.
        /// </summary>
        [Category("Property Changed")]
        [Browsable(true)]
        [HMIBrowsable(false)]
        [HMIPortProperty(HMIPortDirection.Output)]
        public event EventHandler VerticalAxisMinChanged;

        /// <summary>
        /// Raised whenever verticalMax changes, including when the VerticalAxisMin setter pushes it
        /// up to keep the range valid.
        /// </summary>
        [Category("Property Changed")]
        [Browsable(true)]
        [HMIBrowsable(false)]
        [HMIPortProperty(HMIPortDirection.Output)]
        public event EventHandler VerticalAxisMaxChanged;

        /// <summary>
        /// Constructs new instance of ProfileBox.
        /// </summary>
        public ProfileBox()
        {
            dataSlots = new ProfileBoxDataSlot[NumDataSlots];
            // These slot colors match the DefaultValue attributes on Data1Color to Data8Color, so
            // the designer treats them as unchanged.
            dataSlots[0] = new ProfileBoxDataSlot(this, Color.DarkBlue);
            dataSlots[1] = new ProfileBoxDataSlot(this, Color.DarkGreen);
            dataSlots[2] = new ProfileBoxDataSlot(this, Color.Crimson);
            dataSlots[3] = new ProfileBoxDataSlot(this, Color.DodgerBlue);
            dataSlots[4] = new ProfileBoxDataSlot(this, Color.Chocolate);
            dataSlots[5] = new ProfileBoxDataSlot(this, Color.MediumOrchid);
            dataSlots[6] = new ProfileBoxDataSlot(this, Color.Purple);
            dataSlots[7] = new ProfileBoxDataSlot(this, Color.Gold);

            BackColor = Color.White;
            axisColor = Color.Black;
            gridColor = Color.LightGray;

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ContainerControl, false);
            // Opaque together with AllPaintingInWmPaint skips background erasing; PaintAll fills
            // every region itself, so any new region must be painted there as well.
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.UserMouse, true);

            DoubleBuffered = true;

            // Typographic format gives tight text measurement for label placement; NoWrap keeps
            // each label on one line.
            axisTextFormat = new StringFormat(StringFormat.GenericTypographic);
            axisTextFormat.FormatFlags |= StringFormatFlags.NoWrap;
        }

        protected override Size DefaultSize => new Size(280, 190);

        /// <summary>
        /// The font must be measured before layout because CalculateLayout sizes rows from
        /// fontHeight and fontWidth.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            MeasureFont();
            if (DesignMode)
            {
                // In the designer a sample curve is loaded so the control shows something; at
                // runtime the configured default size mode is applied after the first layout.
                GenerateExampleProfile();
                CalculateLayout();
            }
            else
            {
                CalculateLayout();
                ApplyDefaultMode();
            }
        }

        /// <summary>
        /// Releases the brushes, limit pens, slot pens, the shared StringFormat and the context
        /// menu; menu item fields are nulled so nothing refers to the disposed menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseBrushes();
                if (limits != null)
                    limits.Dispose();
                if (dataSlots != null)
                    for (int i = 0; i < dataSlots.Length; i++)
                        dataSlots[i].Dispose();
                if (axisTextFormat != null)
                {
                    axisTextFormat.Dispose();
                    axisTextFormat = null;
                }
                zoomInMenuItem = null;
                zoomOutMenuItem = null;
                zoomFitMenuItem = null;
                zoomDefaultMenuItem = null;
                if (contextMenu != null)
                {
                    contextMenu.Dispose();
                    contextMenu = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Nulling the brushes makes the next PaintAll rebuild them from the current colors, which
        /// is how the color setters take effect.
        /// </summary>
        private void ReleaseBrushes()
        {
            if (backgroundBrush != null)
            {
                backgroundBrush.Dispose();
                backgroundBrush = null;
            }
            if (axisBrush != null)
            {
                axisBrush.Dispose();
                axisBrush = null;
            }
            if (gridBrush != null)
            {
                gridBrush.Dispose();
                gridBrush = null;
            }
        }

        /// <summary>
        /// Fills slot 0 with 101 samples of sin(v)/v over v from -6π to 6π, scaled into the
        /// vertical range. With the default range 0 to 100, the middle sample is 25 + 70 × 1 = 95
        /// and the end samples, where sin is zero, are 25.
        /// </summary>
        private void GenerateExampleProfile()
        {
            float[] ydata = new float[101];
            double vScale = (double)(verticalMax - verticalMin);
            double delta = vScale * 0.7;
            double vOffset = (double)verticalMin + vScale * 0.25;
            for (int i = 0; i < ydata.Length; i++)
            {
                double v = (((double)i) / 100.0 - 0.5) * Math.PI * 12;
                // At v = 0 the value 1 is used, the limit of sin(v)/v, avoiding a division by
                // zero.
                double s = v == 0.0 ? 1 : Math.Sin(v) / v;
                ydata[i] = (float)(vOffset + delta * s);
            }
            dataSlots[0].SetData(ydata);
        }

        /// <summary>
        /// Rounds a proposed spacing to 1, 2.5, 5 or 10 times a power of ten. For 37: e = 1, p =
        /// 10, round(3.7) = 4, which is above 2.75, giving 50. For 18: round(1.8) = 2, above 1.25,
        /// giving 25 × 10^0 = 25. For 0.13: round(1.3) = 1, giving p = 0.1.
        /// </summary>
        private static decimal CalculateScaleStep(decimal proposedStep)
        {
            decimal step = Math.Abs(proposedStep);
            // Spacings this small return zero, which callers treat as no ticks at all.
            if (step < 0.0000000001m)
                return decimal.Zero;
            int e = (int)Math.Floor(Math.Log10((double)step));
            decimal p = (decimal)Math.Pow(10, e);
            // The quotient is rounded to a whole number from 1 to 10, so the thresholds below
            // effectively map 1 to 1, 2 to 2.5, 3 to 5 to 5, and 6 to 10 to 10.
            step = Math.Round(step / p);
            if (step > 5.25m)
                step = (decimal)Math.Pow(10, e + 1);
            else if (step > 2.75m)
                step = 5m * p;
            else if (step > 1.25m)
                step = 25m * (decimal)Math.Pow(10, e - 1);
            else
                step = p;
            // The sign of the proposed step is restored at the end.
            if (proposedStep < 0m)
                step = -step;
            return step;
        }

        /// <summary>
        /// Estimates the pixel width of axis labels from the longest of the first two and last two
        /// labels, times fontWidth, plus 8. For min 0, max 100, step 25: labels "0", "25", "100"
        /// and "75" give 3 characters, so 3 × fontWidth + 8.
        /// </summary>
        private int GetAxisLabelWidth(decimal min, decimal max, decimal step)
        {
            int n;
            if (step == 0)
                n = min.ToString().Length;
            else
            {
                // m is the last tick value not beyond max, found by truncating the number of whole
                // steps from min.
                decimal m = min + Math.Truncate((max - min) / step) * step;
                n = Math.Max(Math.Max(min.ToString(ScaleLabelFormat).Length, (min + step).ToString(ScaleLabelFormat).Length),
                    Math.Max(m.ToString(ScaleLabelFormat).Length, (m - step).ToString(ScaleLabelFormat).Length));
            }
            return n * fontWidth + 8;
        }

        /// <summary>
        /// The scroll bar starts hidden; its SmallChange of 25 pixels matches the Shift+wheel pan
        /// distance in OnMouseWheel.
        /// </summary>
        private void InitScrollBar()
        {
            scrollBar = new HScrollBar();
            scrollBar.Visible = false;
            scrollBar.ValueChanged += scrollBar_ValueChanged;
            scrollBar.SmallChange = 25;
            Controls.Add(scrollBar);
        }

        /// <summary>
        /// Slots and limits call this from their setters, so it returns quietly once the control is
        /// being disposed. A layout invalidation also repaints the horizontal axis, since its
        /// labels depend on the state recomputed at the next paint.
        /// </summary>
        private void InvalidateProfileBox(bool invalidateLayout)
        {
            if (IsDisposed || Disposing)
                return;
            if (invalidateLayout)
            {
                profileLayoutValid = false;
                Invalidate(Rectangle.Union(chartAreaRect, horizontalAxisRect), false);
            }
            else
                Invalidate(chartAreaRect, false);
        }

        /// <summary>
        /// Restores the configured default mode. In a manual default the inDefaultScalingMode flag
        /// makes the zoom derive from DomainDefaultLength again.
        /// </summary>
        private void ApplyDefaultMode()
        {
            sizeMode = defaultSizeMode;
            inDefaultScalingMode = sizeMode == SizeMode.Manual || sizeMode == SizeMode.ManualRightAlign;
            InvalidateProfileBox(true);
        }

        /// <summary>
        /// Recomputes the domain union, zoom, chart width, shift, scroll bar and horizontal ticks
        /// from the slots and the current layout, then marks the layout valid. Everything PaintAll
        /// draws for the domain depends on it.
        /// </summary>
        private void UpdateProfileState()
        {
            // Update union of data domains and overflow flag
            bool all_empty = true;
            double all_domain_min = double.PositiveInfinity, all_domain_max = double.NegativeInfinity;
            dataOverflow = false;
            // Overflowed slots report IsEmpty, so they add nothing to the domain union and only
            // set the overflow flag.
            foreach (var dataSlot in dataSlots)
            {
                if (!dataSlot.IsEmpty)
                {
                    all_empty = false;
                    all_domain_min = Math.Min(all_domain_min, dataSlot.DomainStart);
                    all_domain_max = Math.Max(all_domain_max, dataSlot.DomainEnd);
                }
                else if (dataSlot.DataOverflow)
                    dataOverflow = true;
            }

            // Calculate chart zoom scale
            var chartWidth = chartAreaRect.Width;
            // The local chartWidth is the visible chart width, while this.chartWidth is the full
            // domain width in pixels. Without data, or with no room, the zoom shows
            // DomainDefaultLength across the visible width: a visible width of 201 and a length of
            // 100 give chartWidth 200 and zoom 2.
            if (all_empty || chartWidth < 2)
            {
                if (chartWidth < 1)
                    chartWidth = 1;
                if (defaultDomainLength > 0 && chartWidth > 1)
                {
                    this.chartWidth = chartWidth - 1;
                    chartZoom = this.chartWidth / (double)defaultDomainLength;
                }
                else
                {
                    this.chartWidth = 0;
                    chartZoom = 1.0;
                }
                dataDomainStart = 0.0;
                dataSpan = 0.0;
                dataEmpty = true;
                currentMaxZoom = MaxZoom;
                chartShift = 0;
            }
            else
            {
                // A union that is not finite or is reversed falls back to a domain starting at 0
                // that is DomainDefaultLength long in raw units, which is the length divided by
                // domainScale.
                if (double.IsInfinity(all_domain_min) || double.IsNaN(all_domain_min) ||
                    double.IsInfinity(all_domain_max) || double.IsNaN(all_domain_max) ||
                    all_domain_max < all_domain_min - 0.000001)
                {
                    // If all_domain_min and all_domain_max are invalid / not precise, generate default values
                    all_domain_min = 0.0;
                    all_domain_max = all_domain_min + (double)defaultDomainLength / (double)domainScale;
                }
                else if (all_domain_max <= all_domain_min + 0.000000001)
                {
                    double delta = (double)defaultDomainLength / (double)domainScale;
                    double minimum = delta / 20.0;
                    if (all_domain_min > minimum && all_domain_min < delta - minimum)
                        all_domain_min = 0.0;
                    else
                        all_domain_min -= delta / 2.0;
                    all_domain_max = all_domain_min + delta;
                }
                this.dataDomainStart = all_domain_min;
                this.dataSpan = all_domain_max - all_domain_min;
                // For spans above 1 the zoom is capped so that dataSpan times zoom, and therefore
                // the rounded chartWidth, stays at or below 1073741823.5, which fits in an int.
                currentMaxZoom = dataSpan > 1.0 ? Math.Min(MaxZoom, 1073741823.5 / dataSpan) : MaxZoom;
                dataEmpty = false;
                if (sizeMode == SizeMode.Manual || sizeMode == SizeMode.ManualRightAlign)
                {
                    if (inDefaultScalingMode)
                    {
                        // Default scaling fits DomainDefaultLength into the visible width, for
                        // example 401 pixels and a length of 100 at scale 1 give zoom 4, clamped
                        // between MinZoom and currentMaxZoom.
                        double delta = Math.Abs((double)defaultDomainLength / (double)domainScale);
                        if (delta > 0.0)
                            manualZoom = Math.Max(MinZoom, Math.Min(currentMaxZoom, (chartWidth - 1) / delta));
                    }
                    if (manualZoom > currentMaxZoom)
                        manualZoom = currentMaxZoom;
                    chartZoom = manualZoom;
                    // The full width follows from span and zoom: a span of 1000 at zoom 2 is 2000
                    // pixels. Right alignment pins the shift to the end (2000 - 401 + 1 = 1600 for
                    // a 401-pixel view); Manual clamps manualShift into that range.
                    this.chartWidth = (int)Math.Round(this.dataSpan * manualZoom);
                    if (sizeMode == SizeMode.ManualRightAlign)
                        chartShift = Math.Max(0, this.chartWidth - chartWidth + 1);
                    else
                        chartShift = Math.Max(0, Math.Min(manualShift, this.chartWidth - chartWidth + 1));
                }
                else
                {
                    // Fit mode maps the whole span onto the visible width minus one pixel, with no
                    // shift.
                    this.chartWidth = chartWidth - 1;
                    chartZoom = this.chartWidth / this.dataSpan;
                    chartShift = 0;
                }
            }

            // Adjust scroll bar if active
            bool trigger_adjust = enableManualZoomChange &&
                (sizeMode == SizeMode.Manual || sizeMode == SizeMode.ManualRightAlign) &&
                this.chartWidth >= chartWidth;
            if (trigger_adjust)
            {
                updatingScrollBar = true;
                try
                {
                    if (scrollBar == null)
                        InitScrollBar();
                    // Out-of-range scroll values that this setup allows are clamped again by
                    // scrollBar_ValueChanged.
                    scrollBar.LargeChange = chartWidth - 1;
                    scrollBar.Maximum = this.chartWidth;
                    scrollBar.Value = chartShift;
                } finally
                {
                    updatingScrollBar = false;
                }
            }
            // Showing or hiding the scroll bar changes the chart height and axis position, so
            // layout is rebuilt and this method reruns against the new rectangles before anything
            // else is computed.
            if (trigger_adjust != scrollBarActive)
            {
                scrollBar.Visible = scrollBarActive = trigger_adjust;
                CalculateLayout();
                Invalidate(false);
                UpdateProfileState(); // <-- Reevaluate again after adjusting horizontalAxisRect
                return;
            }

            // Build horizontal axis
            horizontalMin = domainStart + (decimal)dataDomainStart;
            // When the domain is narrower than the view, the axis range covers the whole visible
            // width at the current zoom instead of only the data span.
            decimal horizontalMax;
            if (chartWidth > this.chartWidth)
                horizontalMax = horizontalMin + (decimal)Math.Max(0.0, (chartWidth - 1) / chartZoom) * domainScale;
            else
                horizontalMax = horizontalMin + (decimal)Math.Max(0.0, dataSpan) * domainScale;
            horizontalScaleStep = 0m;
            int oldLabelWidth = 0;
            // Label width depends on the step and the step on label width, so they are refined up
            // to four times until the width stops growing. Labels get 7/4 of their width, at least
            // 60 pixels. At zoom 2 and scale 1, 60 pixels is 30 units, which rounds to a step of
            // 50.
            for (int i = 0; i < 4; i++)
            {
                int labelWidth = Math.Max(ProfileBox.ScaleWidth, GetAxisLabelWidth(horizontalMin, horizontalMax, horizontalScaleStep) * 7 / 4);
                if (labelWidth <= oldLabelWidth)
                    break;
                horizontalScaleStep = CalculateScaleStep(domainScale * labelWidth / (decimal)chartZoom);
                oldLabelWidth = labelWidth;
            }
            // Tick spacing in pixels; for the step of 50 at zoom 2 and scale 1 that is 100 pixels.
            horizontalScaleSize = chartZoom * (double)horizontalScaleStep / (double)domainScale;

            // Layout and paint is now valid
            profileLayoutValid = true;
        }

        /// <summary>
        /// Measures four zeros so that the per-digit width is averaged and rounded up once.
        /// </summary>
        private void MeasureFont()
        {
            using (var gfx = CreateGraphics())
            {
                SizeF size = gfx.MeasureString("0000", Font);
                fontWidth = (int)Math.Ceiling(size.Width / 4f);
                fontHeight = (int)Math.Ceiling(size.Height);
            }
        }

        /// <summary>
        /// Splits the client area into axis, name, padding, scroll bar and chart rectangles, with
        /// 3-pixel padding at top and right, and picks the vertical tick step. Its results feed
        /// UpdateProfileState at the next paint.
        /// </summary>
        private void CalculateLayout()
        {
            Rectangle clientRect = ClientRectangle;
            int verticalNameWidth = (verticalName != null) ? fontHeight + 5 : 0;
            int horizontalNameHeight = (horizontalName != null) ? fontHeight + 5 : 0;
            int scrollBarHeight = (scrollBarActive) ? scrollBar.Height : 0;
            // The vertical axis height used for the step leaves out the scroll bar but subtracts 8
            // extra pixels, while the chart height subtracts the scroll bar.
            int horizontalAxisHeight = 5 + fontHeight; // padding and label
            int verticalAxisHeight = clientRect.Height - 3 - horizontalAxisHeight - horizontalNameHeight - 8;
            int verticalChartHeight = clientRect.Height - 3 - horizontalAxisHeight - horizontalNameHeight - scrollBarHeight;
            if (verticalMin == verticalMax || verticalAxisHeight <= 0 || verticalChartHeight <= 0)
                verticalScaleStep = 0;
            else
            {
                // Aims for at least max(60, fontHeight) pixels between vertical ticks. For a
                // height of 161 and range 0..100, 100 × 60 / 161 ≈ 37.3 rounds to a step of 50,
                // giving ticks at 0, 50 and 100.
                int minLineStep = Math.Max(ProfileBox.ScaleWidth, fontHeight);
                if (verticalAxisHeight > minLineStep)
                    verticalScaleStep = CalculateScaleStep((verticalMax - verticalMin) * (decimal)(minLineStep / (double)verticalAxisHeight));
                else if (verticalAxisHeight > 2 * fontHeight + 8)
                    verticalScaleStep = CalculateScaleStep(verticalMax - verticalMin);
                else
                    verticalScaleStep = 0;
            }
            // The axis width depends on label width, so it can only be computed after the step is
            // known.
            int verticalAxisWidth = 5 + GetAxisLabelWidth(verticalMin, verticalMax, verticalScaleStep);
            verticalAxisRect = new Rectangle(
                clientRect.X + verticalNameWidth, clientRect.Y + 3,
                verticalAxisWidth, verticalChartHeight);
            // The horizontal axis sits above the name row and the scroll bar and spans from the
            // vertical axis to the right padding.
            horizontalAxisRect = new Rectangle(
                verticalAxisRect.Right, clientRect.Bottom - horizontalAxisHeight - horizontalNameHeight - scrollBarHeight,
                clientRect.Right - 3 - verticalAxisRect.Right, horizontalAxisHeight);
            // The bottom-left corner below the vertical axis, filled with background by PaintAll.
            cornerRect = new Rectangle(
                clientRect.X, verticalAxisRect.Bottom,
                verticalAxisRect.Right - clientRect.X, clientRect.Bottom - verticalAxisRect.Bottom);
            // The chart shares its left edge with the right edge of the vertical axis and ends at
            // the top of the horizontal axis.
            chartAreaRect = new Rectangle(
                verticalAxisRect.Right, clientRect.Y + 3,
                clientRect.Right - 3 - verticalAxisRect.Right, horizontalAxisRect.Top - clientRect.Top - 3);
            topPaddingRect = new Rectangle(
                clientRect.X, clientRect.Y,
                clientRect.Width, 3);
            rightPaddingRect = new Rectangle(
                chartAreaRect.Right, topPaddingRect.Bottom,
                3, clientRect.Bottom - topPaddingRect.Bottom);
            if (verticalName == null)
                verticalNameRect = Rectangle.Empty;
            else
                verticalNameRect = new Rectangle(
                    clientRect.X, verticalAxisRect.Top,
                    verticalNameWidth, verticalAxisRect.Height);
            if (horizontalName == null)
                horizontalNameRect = Rectangle.Empty;
            else
                horizontalNameRect = new Rectangle(
                    horizontalAxisRect.Left, horizontalAxisRect.Bottom,
                    horizontalAxisRect.Width, horizontalNameHeight);
            // The scroll bar occupies the bottom strip under the horizontal axis and the name row,
            // with the same width as the axis.
            if (scrollBarActive)
                scrollBar.Bounds = new Rectangle(horizontalAxisRect.X, clientRect.Bottom - scrollBarHeight, 
                    horizontalAxisRect.Width, scrollBarHeight);

            // Layout valid
            InvalidateProfileBox(true);
        }

        /// <summary>
        /// Positive delta (content dragged right) decreases the shift and moves the view toward the
        /// domain start. Nothing happens when the domain fits the view. Reaching the far end
        /// switches to ManualRightAlign so appended data keeps the view at the right edge.
        /// </summary>
        private void Pan(int delta)
        {
            if (dataEmpty || chartWidth < chartAreaRect.Width)
                return;
            int maximalShift = chartWidth - chartAreaRect.Width + 1;
            int newValue = Math.Max(0, Math.Min(chartShift - delta, maximalShift));
            if (newValue != chartShift)
            {
                chartShift = manualShift = newValue;
                if (newValue >= maximalShift)
                    sizeMode = SizeMode.ManualRightAlign;
                else
                    sizeMode = SizeMode.Manual;
                if (scrollBarActive && scrollBar != null)
                {
                    updatingScrollBar = true;
                    try
                    {
                        // The value is clamped to Maximum - LargeChange, and the guard flag stops
                        // scrollBar_ValueChanged from feeding the change back.
                        scrollBar.Value = Math.Max(0, Math.Min(scrollBar.Maximum - scrollBar.LargeChange, chartShift));
                    } finally
                    {
                        updatingScrollBar = false;
                    }
                }
                Invalidate(Rectangle.Union(chartAreaRect, horizontalAxisRect), false);
            }
        }

        /// <summary>
        /// Zooms by a factor of 1.5 in the direction given by the sign of dir, keeping the domain
        /// point at pixel poi of the chart in place. Crossing the fit zoom in either direction
        /// snaps to Fit mode instead.
        /// </summary>
        private void Zoom(int dir, int poi)
        {
            if (dataEmpty)
                return;
            double newManualZoom = Math.Min(currentMaxZoom, Math.Max(MinZoom, dir > 0 ? chartZoom * 1.5 : chartZoom / 1.5));
            double fitZoom = (chartAreaRect.Width - 1) / dataSpan;
            // && binds tighter than ||, so these are two alternatives: zooming in across fit from
            // below, or zooming out across fit from above.
            if (dir > 0 && chartZoom < fitZoom && newManualZoom >= fitZoom - 0.000001 ||
                dir < 0 && chartZoom > fitZoom && newManualZoom <= fitZoom + 0.000001)
            {
                // Zoom to fit if last zoom operation would make things smaller then "fit"
                if (sizeMode != SizeMode.Fit)
                {
                    manualZoom = fitZoom;
                    manualShift = 0;
                    sizeMode = SizeMode.Fit;
                    inDefaultScalingMode = false;
                    UpdateProfileState();
                    Invalidate(Rectangle.Union(chartAreaRect, horizontalAxisRect), false);
                }
            }
            else
            {
                if (Math.Abs(chartZoom - newManualZoom) > 0.00000001)
                {
                    // Recalculate chart shift to preserve the point under the mouse (or keep in the center)
                    manualShift = chartShift = (int)((chartShift + poi) / chartZoom * newManualZoom) - poi;
                    // Right alignment survives only when zooming around a point in the right
                    // quarter of the chart.
                    if (sizeMode != SizeMode.ManualRightAlign || poi < chartAreaRect.Width * 3 / 4)
                        sizeMode = SizeMode.Manual;
                    chartZoom = manualZoom = newManualZoom;
                    inDefaultScalingMode = false;
                    // UpdateProfileState clamps chartShift into the new range, and copying it back
                    // stores the clamped value as the user's shift.
                    UpdateProfileState(); // preview changes in axes to search correct position
                    manualShift = chartShift; // recalculate chart position again to fit in boundaries
                    Invalidate(Rectangle.Union(chartAreaRect, horizontalAxisRect), false);
                }
            }
        }

        /// <summary>
        /// Zooms around the horizontal center of the chart, as the context menu commands do.
        /// </summary>
        private void Zoom(int dir)
        {
            Zoom(dir, chartAreaRect.Width / 2);
        }

        /// <summary>
        /// Starts at tick index floor(chartShift / tick pixels), so labels begin at the first tick
        /// at or left of the view, and steps right until past the domain or view end. The label
        /// value is kept in decimal and advanced by the step, matching the tick index.
        /// </summary>
        private void PaintHorizontalAxis(Graphics g)
        {
            if (horizontalAxisRect.Width < 1 || horizontalAxisRect.Height < 1)
                return;
            g.FillRectangle(backgroundBrush, horizontalAxisRect);
            g.FillRectangle(axisBrush, horizontalAxisRect.X, horizontalAxisRect.Y, horizontalAxisRect.Width, 1);
            if (horizontalScaleSize <= 0)
                return;
            // Pixel positions of the domain start and end in client coordinates after scrolling.
            int domainBeginPixel = horizontalAxisRect.X - chartShift;
            int domainEndPixel = domainBeginPixel + this.chartWidth;
            axisTextFormat.LineAlignment = StringAlignment.Near;
            // Labels within half a step of the start are left-aligned and those within half a step
            // of the end are pulled left, so edge labels are not cut off.
            double centeringThresholdLow = domainBeginPixel + horizontalScaleSize / 2;
            double centeringThresholdHigh = Math.Max(domainEndPixel, horizontalAxisRect.Right) - horizontalScaleSize / 2;
            int n = (int)Math.Floor(chartShift / horizontalScaleSize);
            decimal label = horizontalMin + horizontalScaleStep * n;
            // When the domain extends beyond the view, one tick up to half a step past the right
            // edge is still drawn, clipped, so a partly visible label appears; the extra 0.5
            // absorbs rounding.
            double domainLength = horizontalAxisRect.Right - 1;
            if (domainLength <= domainEndPixel)
                domainLength = Math.Min(domainLength + horizontalScaleSize / 2, domainEndPixel);
            domainLength += 0.5;
            for (; ; )
            {
                double x = domainBeginPixel + n * horizontalScaleSize;
                if (x > domainLength)
                    break;
                int tickX = (int)Math.Round(x);
                g.FillRectangle(axisBrush, tickX, horizontalAxisRect.Y, 1, 5);
                string labelText = label.ToString(ScaleLabelFormat);
                float labelX = tickX;
                if (tickX < centeringThresholdLow)
                    axisTextFormat.Alignment = StringAlignment.Near;
                else if (tickX < centeringThresholdHigh)
                    axisTextFormat.Alignment = StringAlignment.Center;
                else
                {
                    axisTextFormat.Alignment = StringAlignment.Near;
                    SizeF labelSize = g.MeasureString(labelText, Font, 0, axisTextFormat);
                    int valueRightLimit = Math.Max(horizontalAxisRect.Right - 1, domainEndPixel);
                    // Centers the label on the tick unless that would pass the right limit, then
                    // moves it left, but never further than fully to the left of the tick.
                    labelX = Math.Max(labelX - labelSize.Width - 1f, Math.Min(labelX - labelSize.Width / 2, valueRightLimit - labelSize.Width));
                    labelX = (float)Math.Ceiling(labelX);
                }
                g.DrawString(labelText, Font, axisBrush, labelX, horizontalAxisRect.Y + 5, axisTextFormat);
                n++;
                label += horizontalScaleStep;
            }
        }

        /// <summary>
        /// The name is centered in its own row under the axis.
        /// </summary>
        private void PaintHorizontalAxisName(Graphics g)
        {
            if (horizontalName == null || horizontalNameRect.Width < 1 || horizontalNameRect.Height < 1)
                return;
            g.FillRectangle(backgroundBrush, horizontalNameRect);
            axisTextFormat.LineAlignment = StringAlignment.Near;
            axisTextFormat.Alignment = StringAlignment.Center;
            g.DrawString(horizontalName, Font, axisBrush, horizontalNameRect, axisTextFormat);
        }

        /// <summary>
        /// Draws ticks from min upward in step increments up to max, with pixel y measured up from
        /// the chart bottom. For a 150-pixel chart and range 0..100, yZoom is 1.5, so label 50 sits
        /// 75 pixels above the bottom.
        /// </summary>
        private void PaintVerticalAxis(Graphics g)
        {
            if (verticalAxisRect.Width < 1 || verticalAxisRect.Height < 1)
                return;
            g.FillRectangle(backgroundBrush, verticalAxisRect);
            g.FillRectangle(axisBrush, verticalAxisRect.Right - 1, verticalAxisRect.Y, 1, verticalAxisRect.Height);
            if (verticalMax <= verticalMin || verticalScaleStep <= 0)
                return;
            double verticalOrigin = (double)verticalMin;
            double yZoom = chartAreaRect.Height / (double)(verticalMax - verticalMin);
            double halfLabelHeight = (double)verticalScaleStep * yZoom * 0.5;
            // Labels whose tick is within half a step of the top hang below it, those near the
            // bottom sit above it, and the rest are centered, so none leave the axis.
            double lowLabelY = verticalAxisRect.Top + halfLabelHeight;
            double highLabelY = verticalAxisRect.Bottom - halfLabelHeight;
            axisTextFormat.Alignment = StringAlignment.Far;
            for (decimal label = verticalMin; label <= verticalMax; label += verticalScaleStep)
            {
                int y = chartAreaRect.Bottom - 1 - (int)(((double)label - verticalOrigin) * yZoom);
                // The tick at max can round above the axis, so it is pinned to the top edge.
                if (y < verticalAxisRect.Top)
                    y = verticalAxisRect.Top;
                g.FillRectangle(axisBrush, verticalAxisRect.Right - 5, y, 5, 1);
                if (y > highLabelY)
                    axisTextFormat.LineAlignment = StringAlignment.Far;
                else if (y > lowLabelY)
                    axisTextFormat.LineAlignment = StringAlignment.Center;
                else
                    axisTextFormat.LineAlignment = StringAlignment.Near;
                g.DrawString(label.ToString(ScaleLabelFormat), Font, axisBrush, verticalAxisRect.Right - 7, y, axisTextFormat);
            }
        }

        /// <summary>
        /// After a -90° rotation, a point (x, y) on screen is reached by drawing at (-y, x), hence
        /// the negated center y. The rotation is not undone here; PaintAll restores the saved
        /// graphics state afterwards.
        /// </summary>
        private void PaintVerticalAxisName(Graphics g)
        {
            if (verticalName == null || verticalNameRect.Width < 1 || verticalNameRect.Height < 1)
                return;
            g.FillRectangle(backgroundBrush, verticalNameRect);
            axisTextFormat.LineAlignment = StringAlignment.Near;
            axisTextFormat.Alignment = StringAlignment.Center;
            g.RotateTransform(-90);
            g.DrawString(verticalName, Font, axisBrush, -(verticalNameRect.Top + verticalNameRect.Height / 2), verticalNameRect.Left + 5, axisTextFormat);
        }

        /// <summary>
        /// yValue is pixels above the chart bottom. The marker is skipped if more than 4 pixels
        /// outside the chart; otherwise it draws a horizontal line across the chart and a 9-pixel
        /// dot centered on (x, y).
        /// </summary>
        private void DrawProbeMarker(Graphics g, Pen linePen, Brush markerBrush, int x, double yValue)
        {
            int y = (int)yValue;
            if (y >= -4 && y <= chartAreaRect.Height + 4)
            {
                y = chartAreaRect.Bottom - 1 - y;
                g.DrawLine(linePen, chartAreaRect.Left, y, chartAreaRect.Right, y);
                g.FillEllipse(markerBrush, x - 4 - 0.5f, y - 4 - 0.5f, 9, 9);
            }
        }

        /// <summary>
        /// Turns the mouse position into a raw domain position and asks each slot for the value
        /// range and domain span it shows there; only slots holding a profile primitive answer. The
        /// slot whose value box is nearest the pointer wins, and its values are drawn with a dashed
        /// cursor line, markers and a tooltip.
        /// </summary>
        private void PaintProbe(Graphics g, double dStart, double dScale, double vStart, double vScale)
        {
            if (dataEmpty)
                return;
            int ppx = mousePrevPos.X - chartAreaRect.Left;
            int ppy = chartAreaRect.Bottom - 1 - mousePrevPos.Y;
            double poi = ppx / dScale + dStart;
            double minValue = 0.0, maxValue = 0.0, domainBegin = 0.0, domainEnd = 0.0;
            double closestDistance = double.PositiveInfinity;
            double probeVisualX = ppx;
            ProfileBoxDataSlot visualDataSlot = null;
            foreach (var dataSlot in dataSlots)
            {
                double md = 0.0, mxd = 0.0, db = 0.0, de = 0.0;
                if (!dataSlot.Probe(poi, chartZoom, ref md, ref mxd, ref db, ref de))
                    continue;
                if (double.IsNaN(md) || double.IsNaN(mxd))
                {
                    // Slots reporting NaN are kept only as a fallback when no slot with real
                    // values has been seen yet; any real value later replaces them.
                    if (visualDataSlot == null)
                    {
                        visualDataSlot = dataSlot;
                        minValue = md;
                        maxValue = mxd;
                        domainBegin = db;
                        domainEnd = de;
                    }
                    continue;
                }
                // Calculate mouse pointer distance to data point
                double px = Math.Max((db - dStart)*dScale, Math.Min((de - dStart)*dScale, ppx));
                double py = Math.Max((md - vStart)*vScale, Math.Min((mxd - vStart)*vScale, ppy));
                double dpx = ppx - px;
                double dpy = ppy - py;
                double d = dpx * dpx + dpy * dpy;
                // Select closest data slot and remember it's pixel coordinats for painting
                // active profile position indicator (vertical dotted line)
                if (d < closestDistance)
                {
                    visualDataSlot = dataSlot;
                    closestDistance = d;
                    probeVisualX = px;
                    minValue = md;
                    maxValue = mxd;
                    domainBegin = db;
                    domainEnd = de;
                }
            }
            if (visualDataSlot == null)
                return;
            int xDecDigits;
            // Integer start and scale give integer X labels; otherwise 2 to 4 decimals depending
            // on scale, for example scale 0.01 gives 1 + 2 = 3 decimals and scale 0.5 gives 2.
            if (Math.Floor(domainStart) == domainStart && Math.Floor(domainScale) == domainScale)
                xDecDigits = 0;
            else
                xDecDigits = Math.Max(2, Math.Min(4, 1 - (int)Math.Floor(Math.Log10((double)domainScale))));
            // Y decimals are 5 minus the order of magnitude of the larger axis bound, clamped to
            // 0..6; a range up to 100 gives 5 - 2 = 3 decimals.
            int yDecDigits = Math.Max(0, Math.Min(6, 5 - (int)Math.Floor(Math.Log10((double)Math.Max(Math.Abs(VerticalAxisMin), Math.Abs(VerticalAxisMax))))));
            string xFormat = "F" + xDecDigits, yFormat = "F" + yDecDigits;
            // The cursor line is drawn at the chosen slot's nearest point, not at the raw mouse x.
            ppx = (int)Math.Round(probeVisualX + chartAreaRect.Left);
            using (var highlightPen = new Pen(axisBrush, 1))
            using (var markerBrush = new SolidBrush(visualDataSlot.Color))
            {
                highlightPen.DashStyle = DashStyle.Dash;
                g.DrawLine(highlightPen, ppx + 0.5f, chartAreaRect.Top, ppx + 0.5f, chartAreaRect.Bottom);
                // Y axis labels and markers
                string yLabel;
                // A single value gets one marker; a min/max pair, such as several samples per
                // pixel, gets two markers and a "min ... max" label.
                if (double.IsNaN(minValue) || double.IsNaN(maxValue))
                    yLabel = float.NaN.ToString(yFormat);
                else if (minValue == maxValue)
                {
                    DrawProbeMarker(g, highlightPen, markerBrush, ppx, (minValue - vStart) * vScale);
                    yLabel = minValue.ToString(yFormat);
                }
                else
                {
                    DrawProbeMarker(g, highlightPen, markerBrush, ppx, (maxValue - vStart) * vScale);
                    DrawProbeMarker(g, highlightPen, markerBrush, ppx, (minValue - vStart) * vScale);
                    yLabel = minValue.ToString(yFormat) + " ... " + maxValue.ToString(yFormat);
                }
                // X axis labels
                string xLabel;
                // Domain positions are converted to label units with the same scale and offset as
                // the horizontal axis.
                if (domainBegin == domainEnd)
                    xLabel = (domainBegin * (double)domainScale + (double)domainStart).ToString(xFormat);
                else
                {
                    domainBegin = domainBegin * (double)domainScale + (double)domainStart;
                    domainEnd = domainEnd * (double)domainScale + (double)domainStart;
                    xLabel = domainBegin.ToString(xFormat) + " ... " + domainEnd.ToString(xFormat);
                }
                // Make and measure label text
                string text = "X: " + xLabel + "\r\nY: " + yLabel;
                axisTextFormat.LineAlignment = StringAlignment.Near;
                axisTextFormat.Alignment = StringAlignment.Near;
                SizeF probeTextSize = g.MeasureString(text, Font, 0, axisTextFormat);
                // Determine text area for probe label
                int textLeft = ppx - 8;
                int textTop = mousePrevPos.Y + 24;
                int textWidth = (int)Math.Ceiling(probeTextSize.Width) + 8;
                int textHeight = (int)Math.Ceiling(probeTextSize.Height) + 4;
                if (textTop + textHeight > chartAreaRect.Bottom && mousePrevPos.Y - textHeight - 2 > chartAreaRect.Top)
                    textTop = mousePrevPos.Y - textHeight - 2;
                if (textLeft < chartAreaRect.Left)
                    textLeft = chartAreaRect.Left;
                else if (textLeft + textWidth > chartAreaRect.Right)
                    textLeft = chartAreaRect.Right - textWidth;
                Rectangle textRect = new Rectangle(textLeft, textTop, textWidth, textHeight);
                RectangleF textRectF = textRect;
                textRectF.X -= 0.5f;
                textRectF.Y -= 0.5f;
                // Paint opaque background
                g.FillRectangle(backgroundBrush, textRectF);
                using (var framePen = new Pen(axisBrush))
                    g.DrawRectangle(framePen, textRect.X, textRect.Y, textRect.Width - 1, textRect.Height - 1);
                // Paint text
                textRectF.X += 4f;
                textRectF.Y += 2f;
                g.DrawString(text, Font, markerBrush, textRectF, axisTextFormat);
            }
        }

        /// <summary>
        /// Paints in a fixed order: background, overflow message, grid, limit lines, data series,
        /// then probe, so later items cover earlier ones. Nothing past the overflow message is
        /// drawn while the vertical range is invalid.
        /// </summary>
        private void PaintChart(Graphics g)
        {
            if (chartAreaRect.Width < 1 || chartAreaRect.Height < 1)
                return;
            g.FillRectangle(backgroundBrush, chartAreaRect);
            if (dataOverflow)
            {
                axisTextFormat.Alignment = StringAlignment.Center;
                axisTextFormat.LineAlignment = StringAlignment.Center;
                g.DrawString(LocalizationManager.GetString("ProfileBox.OverflowError"), Font, axisBrush, chartAreaRect, axisTextFormat);
            }
            if (verticalMax <= verticalMin)
                return;
            double verticalOrigin = (double)verticalMin;
            double yZoom = chartAreaRect.Height / (double)(verticalMax - verticalMin);
            if (verticalScaleStep > 0.0m)
            {
                // Grid lines start one step above min and stop below max, so they do not overlap
                // the chart frame.
                decimal gridlineValue = verticalMin + verticalScaleStep;
                while (gridlineValue < verticalMax)
                {
                    int y = chartAreaRect.Bottom - 1 - (int)(((double)gridlineValue - verticalOrigin) * yZoom);
                    g.FillRectangle(gridBrush, chartAreaRect.X, y, chartAreaRect.Width, 1);
                    gridlineValue += verticalScaleStep;
                }
            }
            if (horizontalScaleSize > 0.0)
            {
                // Grid lines follow the horizontal ticks, skipping index 0 at the domain start.
                // With shift 30 and 100-pixel ticks, n = 0.3 and the first line is at 70 pixels,
                // the tick of index 1.
                double n = (chartShift / horizontalScaleSize);
                double x = horizontalAxisRect.X + horizontalScaleSize * (Math.Max(1.0, Math.Floor(n)) - n);
                while (x < chartAreaRect.Right)
                {
                    g.FillRectangle(gridBrush, (int)Math.Round(x), chartAreaRect.Y, 1, chartAreaRect.Height);
                    x += horizontalScaleSize;
                }
            }
            if (highQualityMode)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.CompositingQuality = CompositingQuality.Default;
            }
            else
            {
                g.SmoothingMode = SmoothingMode.HighSpeed;
                g.CompositingQuality = CompositingQuality.HighSpeed;
            }
            if (limits != null && limits.Count > 0)
            {
                foreach (var limit in limits)
                {
                    // Limits more than a line width outside the chart are skipped. For dashed
                    // styles the start is offset by the shift modulo the pattern width so the
                    // pattern moves with scrolling.
                    double y = ((double)limit.Value - verticalOrigin) * yZoom;
                    if (y > -limit.LineWidth && y < chartAreaRect.Height + limit.LineWidth)
                    {
                        int posY = chartAreaRect.Bottom - 1 - (int)y;
                        float x = 0.5f;
                        if (limit.Style != ProfileBoxLimitStyle.Solid && chartShift > 0)
                        {
                            double dashWidth = limit.LineWidth * (limit.Style == ProfileBoxLimitStyle.DashDot ? 6 : 8);
                            x += (float)(chartShift % dashWidth);
                        }
                        g.DrawLine(limit.Pen, chartAreaRect.X - x, posY, chartAreaRect.Right, posY);
                    }
                }
            }
            if (dataEmpty)
                return;
            // These locals hide the fields of the same names: here they are the raw domain value
            // at the left edge and the pixels per unit, as slots expect.
            double domainStart = chartShift / chartZoom + dataDomainStart;
            double domainScale = chartZoom;
            for (int i = 0; i < NumDataSlots; i++)
                dataSlots[i].Draw(g, chartAreaRect, domainStart, domainScale, verticalOrigin, yZoom);
            g.SmoothingMode = SmoothingMode.Default;
            g.CompositingQuality = CompositingQuality.Default;
            // The probe is drawn only while the pointer is inside the chart and no pan is in
            // progress.
            if (enableProbe && !mousePrevPos.IsEmpty && chartAreaRect.Contains(mousePrevPos) && !mousePanning)
                PaintProbe(g, domainStart, domainScale, verticalOrigin, yZoom);
        }

        /// <summary>
        /// Rebuilds state and brushes if needed, then paints only regions that meet the clip
        /// rectangle. Each region is clipped to itself inside a saved graphics state, so clipping
        /// and rotated text do not leak into the next region; the chart goes last without
        /// restoring.
        /// </summary>
        private void PaintAll(Graphics g, Rectangle clipRect)
        {
            if (!profileLayoutValid) // <-- Calculates horizontalScaleStep, horizontalScaleSize and chartWidth
                UpdateProfileState();
            if (backgroundBrush == null)
                backgroundBrush = new SolidBrush(BackColor);
            if (axisBrush == null)
                axisBrush = new SolidBrush(axisColor);
            if (gridBrush == null)
                gridBrush = new SolidBrush(gridColor);
            if (clipRect.IntersectsWith(cornerRect))
                g.FillRectangle(backgroundBrush, cornerRect);
            if (clipRect.IntersectsWith(topPaddingRect))
            {
                g.FillRectangle(backgroundBrush, topPaddingRect);
                if (chartAreaRect.Width > 0)
                    g.FillRectangle(axisBrush, chartAreaRect.Left - 1, topPaddingRect.Bottom - 1, chartAreaRect.Width + 2, 1);
            }
            if (clipRect.IntersectsWith(rightPaddingRect))
            {
                g.FillRectangle(backgroundBrush, rightPaddingRect);
                if (chartAreaRect.Height > 0)
                    g.FillRectangle(axisBrush, rightPaddingRect.Left, chartAreaRect.Top, 1, chartAreaRect.Height + 1);
            }
            if (clipRect.IntersectsWith(horizontalAxisRect))
            {
                var gs = g.Save();
                g.IntersectClip(horizontalAxisRect);
                PaintHorizontalAxis(g);
                g.Restore(gs);
            }
            if (horizontalName != null && clipRect.IntersectsWith(horizontalNameRect))
            {
                var gs = g.Save();
                g.IntersectClip(horizontalNameRect);
                PaintHorizontalAxisName(g);
                g.Restore(gs);
            }
            if (clipRect.IntersectsWith(verticalAxisRect))
            {
                var gs = g.Save();
                g.IntersectClip(verticalAxisRect);
                PaintVerticalAxis(g);
                g.Restore(gs);
            }
            if (verticalName != null && clipRect.IntersectsWith(verticalNameRect))
            {
                var gs = g.Save();
                g.IntersectClip(verticalNameRect);
                PaintVerticalAxisName(g);
                g.Restore(gs);
            }
            if (clipRect.IntersectsWith(chartAreaRect))
            {
                g.IntersectClip(chartAreaRect);
                PaintChart(g);
            }
        }

        #region Overridden events

        protected override void OnPaint(PaintEventArgs e)
        {
            PaintAll(e.Graphics, e.ClipRectangle);
        }

        /// <summary>
        /// Layout is only recomputed once a handle exists, because font metrics are measured in
        /// OnCreateControl.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (IsHandleCreated)
                CalculateLayout();
        }

        /// <summary>
        /// A new font changes row heights and label widths, so it is measured again before layout.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (IsHandleCreated)
            {
                MeasureFont();
                CalculateLayout();
            }
        }

        /// <summary>
        /// Shows the horizontal resize cursor while panning, or over a chart that is wider than the
        /// view in a manual mode without the probe; otherwise the arrow. The cursor is assigned
        /// only when it changes.
        /// </summary>
        private void UpdateCursor(Point p)
        {
            Cursor cursor;
            if (enableManualZoomChange && 
                (sizeMode == SizeMode.Manual || sizeMode == SizeMode.ManualRightAlign) && !dataEmpty)
            {
                if (mousePanning)
                    cursor = Cursors.SizeWE;
                else if (!enableProbe && chartAreaRect.Contains(p) && chartWidth > chartAreaRect.Width)
                    cursor = Cursors.SizeWE;
                else
                    cursor = Cursors.Arrow;
            }
            else
                cursor = Cursors.Arrow;
            if (Cursor != cursor)
                Cursor = cursor;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left or middle press inside the chart starts panning, but only in a manual mode
            // with data. Another button ends a pan still in progress.
            if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) &&
                enableManualZoomChange &&
                chartAreaRect.Contains(e.Location) &&
                (sizeMode == SizeMode.Manual || sizeMode == SizeMode.ManualRightAlign) && !dataEmpty)
            {
                mousePanning = true;
                UpdateCursor(e.Location);
            }
            else if (mousePanning)
            {
                mousePanning = false;
                UpdateCursor(e.Location);
            }
            // Storing the position and repainting moves the probe to the pressed point.
            mousePrevPos = e.Location;
            if (enableProbe && chartAreaRect.Contains(e.Location))
                Invalidate(chartAreaRect);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (mousePanning)
            {
                mousePanning = false;
                UpdateCursor(e.Location);
            }
            mousePrevPos = e.Location;
            if (enableProbe && chartAreaRect.Contains(e.Location))
                Invalidate(chartAreaRect);
            base.OnMouseUp(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Losing mouse capture, for example to another window, ends a pan, and the probe is
            // repainted since it is hidden during pans.
            if (mousePanning && !Capture)
            {
                mousePanning = false;
                if (enableProbe && chartAreaRect.Contains(mousePrevPos))
                    Invalidate(chartAreaRect);
            }
            base.OnMouseCaptureChanged(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mousePanning && enableManualZoomChange &&
                (sizeMode == SizeMode.Manual || sizeMode == SizeMode.ManualRightAlign) && !dataEmpty)
            {
                // Panning follows the horizontal movement since the last event, so mousePrevPos
                // must be updated only after it has been used.
                int delta = e.Location.X - mousePrevPos.X;
                Pan(delta);
            }
            // The probe is repainted when either the old or the new position is in the chart, so
            // it is erased when the pointer leaves.
            if (enableProbe && (chartAreaRect.Contains(mousePrevPos) || chartAreaRect.Contains(e.Location)))
                Invalidate(chartAreaRect);
            mousePrevPos = e.Location;
            UpdateCursor(e.Location);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // While panning or captured, the last position is kept. Otherwise Point.Empty hides
            // the probe until the pointer returns.
            if (enableProbe && !mousePanning && !Capture)
            {
                if (chartAreaRect.Contains(mousePrevPos))
                    Invalidate(chartAreaRect);
                mousePrevPos = Point.Empty;
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (enableManualZoomChange && e.Button == MouseButtons.Right && chartAreaRect.Contains(e.Location))
            {
                // Hide probe indication since captions in context menu may overlap
                if (enableProbe && chartAreaRect.Contains(mousePrevPos))
                {
                    mousePrevPos = Point.Empty;
                    Invalidate(chartAreaRect);
                    Update();
                }
                // Context menu
                if (contextMenu == null)
                {
                    contextMenu = new ContextMenuStrip();
                    zoomInMenuItem = contextMenu.Items.Add(LocalizationManager.GetString("VideoBox.ZoomIn"), null, ContextMenu_ZoomIn);
                    zoomOutMenuItem = contextMenu.Items.Add(LocalizationManager.GetString("VideoBox.ZoomOut"), null, ContextMenu_ZoomOut);
                    contextMenu.Items.Add("-");
                    zoomFitMenuItem = contextMenu.Items.Add(LocalizationManager.GetString("VideoBox.ZoomToFit"), null, ContextMenu_ZoomFit);
                    zoomDefaultMenuItem = contextMenu.Items.Add(LocalizationManager.GetString("ProfileBox.ZoomDefault"), null, ContextMenu_ZoomDefault);
                }
                zoomInMenuItem.Enabled = !dataEmpty && chartZoom < currentMaxZoom;
                zoomOutMenuItem.Enabled = !dataEmpty && chartZoom > MinZoom;
                zoomFitMenuItem.Enabled = !dataEmpty && sizeMode != SizeMode.Fit;
                zoomDefaultMenuItem.Visible = defaultSizeMode != SizeMode.Fit;
                // The default zoom item is shown only when the default mode is manual, and
                // disabled while that default scaling is already active.
                zoomDefaultMenuItem.Enabled = !dataEmpty && defaultSizeMode != SizeMode.Fit && !inDefaultScalingMode;
                contextMenu.Show(this, e.Location);
            }
            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (enableManualZoomChange && e.Button == MouseButtons.Left && chartAreaRect.Contains(e.Location))
            {
                // Double-click zooms in around the pointer and Shift+double-click zooms out.
                Zoom((ModifierKeys & Keys.Shift) != 0 ? -1 : 1, e.Location.X - chartAreaRect.X);
                UpdateCursor(e.Location);
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (enableManualZoomChange && chartAreaRect.Contains(e.Location))
            {
                // Shift+wheel pans by 25 pixels per notch direction; the plain wheel zooms around
                // the pointer by the sign of the wheel delta.
                if ((ModifierKeys & Keys.Shift) != 0)
                    Pan(e.Delta > 0 ? 25 : -25);
                else
                    Zoom(e.Delta, e.Location.X - chartAreaRect.X);
                UpdateCursor(e.Location);
            }
            base.OnMouseWheel(e);
        }

        #endregion

        void ContextMenu_ZoomIn(object sender, EventArgs e)
        {
            Zoom(1);
        }

        void ContextMenu_ZoomOut(object sender, EventArgs e)
        {
            Zoom(-1);
        }

        void ContextMenu_ZoomFit(object sender, EventArgs e)
        {
            // Unlike the fit snap in Zoom, this leaves manualZoom and manualShift as they were.
            if (sizeMode != SizeMode.Fit)
            {
                sizeMode = SizeMode.Fit;
                inDefaultScalingMode = false;
                UpdateProfileState();
                Invalidate(Rectangle.Union(chartAreaRect, horizontalAxisRect), false);
            }
        }

        void ContextMenu_ZoomDefault(object sender, EventArgs e)
        {
            ApplyDefaultMode();
        }

        /// <summary>
        /// User scrolling only: the value is clamped to the shift range, stored as both current and
        /// manual shift, and reaching the end switches to ManualRightAlign.
        /// </summary>
        void scrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (updatingScrollBar)
                return;
            int newValue = Math.Max(0, Math.Min(scrollBar.Value, chartWidth - chartAreaRect.Width + 1));
            if (chartShift != newValue)
            {
                manualShift = chartShift = newValue;
                if (newValue >= chartWidth - chartAreaRect.Width + 1)
                    sizeMode = SizeMode.ManualRightAlign;
                else
                    sizeMode = SizeMode.Manual;
                Invalidate(Rectangle.Union(chartAreaRect, horizontalAxisRect), false);
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets vertical axis minimum.
        /// <seealso cref="VerticalAxisMax"/>
        /// </summary>
        [DefaultValue(typeof(decimal), "0")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.VerticalAxisMinDesc")]
        public decimal VerticalAxisMin
        {
            get { return verticalMin; }
            set
            {
                // The value is clamped to ±ValueLimit. If it reaches max, max is pushed 0.01 above
                // it and both events fire: with max 100, setting min to 100 makes max 100.01.
                if (value < -ValueLimit)
                    value = -ValueLimit;
                else if (value > ValueLimit)
                    value = ValueLimit;
                if (verticalMin != value)
                {
                    verticalMin = value;
                    OnVerticalAxisMinChanged();
                    if (verticalMax <= verticalMin)
                    {
                        verticalMax = verticalMin + 0.01m;
                        OnVerticalAxisMaxChanged();
                    }
                    if (IsHandleCreated)
                    {
                        // In the designer the sample curve is regenerated to fit the new range
                        // before layout.
                        if (DesignMode)
                            GenerateExampleProfile();
                        CalculateLayout();
                        Invalidate();
                    }
                }
            }
        }

        private void OnVerticalAxisMinChanged()
        {
            if (VerticalAxisMinChanged != null)
                VerticalAxisMinChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets vertical axis maximum.
        /// <seealso cref="VerticalAxisMin"/>
        /// </summary>
        [DefaultValue(typeof(decimal), "100")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.VerticalAxisMaxDesc")]
        public decimal VerticalAxisMax
        {
            get { return verticalMax; }
            set
            {
                // The value is clamped to ±ValueLimit. If it falls to or below min, min is pushed
                // 0.01 below it and both change events are raised.
                if (value < -ValueLimit)
                    value = -ValueLimit;
                else if (value > ValueLimit)
                    value = ValueLimit;
                if (verticalMax != value)
                {
                    verticalMax = value;
                    OnVerticalAxisMaxChanged();
                    if (verticalMax <= verticalMin)
                    {
                        verticalMin = verticalMax - 0.01m;
                        OnVerticalAxisMinChanged();
                    }
                    if (IsHandleCreated)
                    {
                        if (DesignMode)
                            GenerateExampleProfile();
                        CalculateLayout();
                        Invalidate();
                    }
                }
            }
        }

        private void OnVerticalAxisMaxChanged()
        {
            if (VerticalAxisMaxChanged != null)
                VerticalAxisMaxChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Horizontal axis left margin.
        /// </summary>
        [DefaultValue(typeof(decimal), "0")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.DomainStartDesc")]
        public decimal DomainStart
        {
            get { return domainStart; }
            set
            {
                if (value < -ValueLimit)
                    value = -ValueLimit;
                else if (value > ValueLimit)
                    value = ValueLimit;
                if (value != domainStart)
                {
                    // Only labels move: UpdateProfileState recomputes horizontalMin from the new
                    // offset.
                    domainStart = value;
                    if (IsHandleCreated)
                    {
                        UpdateProfileState();
                        Invalidate(false);
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal axis scale factor.
        /// </summary>
        [DefaultValue(typeof(decimal), "1")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.DomainScaleDesc")]
        public decimal DomainScale
        {
            get { return domainScale; }
            set
            {
                // Magnitudes below 0.0001, including zero, become 1; negative scales are kept.
                if (value < 0.0001m && value > -0.0001m)
                    value = 1;
                if (value != domainScale)
                {
                    domainScale = value;
                    if (IsHandleCreated)
                    {
                        UpdateProfileState();
                        Invalidate(false);
                    }
                }
            }
        }

        /// <summary>
        /// Default initial size mode.
        /// </summary>
        [DefaultValue(SizeMode.Fit)]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.DomainDefaultSizeModeDesc")]
        public SizeMode DomainDefaultSizeMode
        {
            get { return defaultSizeMode; }
            // Takes effect only through ApplyDefaultMode, on control creation or the default zoom
            // menu command, so setting it does not redraw.
            set { defaultSizeMode = value; }
        }

        /// <summary>
        /// Default horizontal axis size length.
        /// </summary>
        [DefaultValue(typeof(decimal), "100")]
        [AmrTypeAttribute("Double", Min = 0.001)]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.DomainDefaultLengthDesc")]
        public decimal DomainDefaultLength
        {
            get { return defaultDomainLength; }
            // Clamped into 0.001..ValueLimit, so the length is always positive.
            set { defaultDomainLength = Math.Max(Math.Min(ValueLimit, value), 0.001m); }
        }

        /// <summary>
        /// Vertical axis label.
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("ProfileBox.VerticalAxisNameDesc")]
        public string VerticalAxisName
        {
            get { return verticalName ?? string.Empty; }
            set
            {
                // Blank names become null so CalculateLayout reserves no space for them; the
                // getter turns null back into an empty string.
                if (string.IsNullOrWhiteSpace(value))
                    value = null;
                else
                    value = value.Trim();
                if (verticalName != value)
                {
                    verticalName = value;
                    if (IsHandleCreated)
                    {
                        CalculateLayout();
                        Invalidate(false);
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal axis label.
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("ProfileBox.HorizontalAxisNameDesc")]
        public string HorizontalAxisName
        {
            get { return horizontalName ?? string.Empty; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    value = null;
                else
                    value = value.Trim();
                if (horizontalName != value)
                {
                    horizontalName = value;
                    if (IsHandleCreated)
                    {
                        CalculateLayout();
                        Invalidate(false);
                    }
                }
            }
        }

        [DefaultValue(typeof(Color), "White")]
        [HMIBrowsable(true)]
        [LocalizedDescription("ProfileBox.BackColorDesc")]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // Alpha is forced to 255 because the control is opaque and paints its own
                // background.
                if (value.A < 255)
                    value = Color.FromArgb(255, value);
                if (base.BackColor != value)
                {
                    base.BackColor = value;
                    // Dropping the brushes makes the next paint create them with the new color.
                    ReleaseBrushes();
                    if (IsHandleCreated)
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of axes.
        /// </summary>
        [DefaultValue(typeof(Color), "Black")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("ProfileBox.AxisColorDesc")]
        public Color AxisColor
        {
            get { return axisColor; }
            set
            {
                if (value.A < 255)
                    value = Color.FromArgb(255, value);
                if (axisColor != value)
                {
                    axisColor = value;
                    ReleaseBrushes();
                    if (IsHandleCreated)
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of grid.
        /// </summary>
        [DefaultValue(typeof(Color), "LightGray")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("ProfileBox.GridColorDesc")]
        public Color GridColor
        {
            get { return gridColor; }
            set
            {
                if (value.A < 255)
                    value = Color.FromArgb(255, value);
                if (gridColor != value)
                {
                    gridColor = value;
                    ReleaseBrushes();
                    if (IsHandleCreated)
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Use anti-aliasing and transparency when possible.
        /// </summary>
        [DefaultValue(true)]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Appearance")]
        [LocalizedDescription("ProfileBox.HighQualityModeDesc")]
        public bool HighQualityMode
        {
            get { return highQualityMode; }
            set
            {
                if (value != highQualityMode)
                {
                    highQualityMode = value;
                    if (IsHandleCreated)
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether manual zooming ability is enabled.
        /// </summary>
        [DefaultValue(true)]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.EnableManualZoomChangeDesc")]
        public bool EnableManualZoomChange
        {
            get { return enableManualZoomChange; }
            set
            {
                if (value != enableManualZoomChange)
                {
                    enableManualZoomChange = value;
                    // Any change of this flag returns the view to Fit mode.
                    if (sizeMode != SizeMode.Fit)
                    {
                        sizeMode = SizeMode.Fit;
                        if (IsHandleCreated)
                        {
                            UpdateProfileState();
                            Invalidate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether displaying mouse probe is enabled.
        /// </summary>
        [DefaultValue(false)]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Behavior")]
        [LocalizedDescription("ProfileBox.EnableMouseProbeDesc")]
        public bool EnableMouseProbe
        {
            get { return enableProbe; }
            set
            {
                if (enableProbe != value)
                {
                    // Turning the probe off while it is visible repaints the control so the probe
                    // disappears.
                    if (enableProbe && mousePrevPos != Point.Empty && IsHandleCreated)
                        Invalidate();
                    enableProbe = value;
                }
            }
        }

        /// <summary>
        /// Gets Vertical Axis Limit Lines collection.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Appearance")]
        [LocalizedDescription("ProfileBox.LimitsDesc")]
        public ProfileBoxLimitsCollection Limits
        {
            get
            {
                // The collection is created on first access, so code reading the field must allow
                // for null.
                if (limits == null)
                    limits = new ProfileBoxLimitsCollection(this);
                return limits;
            }
        }

        #region Data slots

        [DefaultValue(typeof(Color), "DarkBlue")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data1Color
        {
            get { return dataSlots[0].Color; }
            set { dataSlots[0].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data1
        {
            // Each DataN property exposes its slot; data is loaded through the slot's SetXxx
            // methods, not by replacing the slot.
            get { return dataSlots[0]; }
        }

        [DefaultValue(typeof(Color), "DarkGreen")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data2Color
        {
            get { return dataSlots[1].Color; }
            set { dataSlots[1].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data2
        {
            get { return dataSlots[1]; }
        }

        [DefaultValue(typeof(Color), "Crimson")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data3Color
        {
            get { return dataSlots[2].Color; }
            set { dataSlots[2].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data3
        {
            get { return dataSlots[2]; }
        }

        [DefaultValue(typeof(Color), "DodgerBlue")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data4Color
        {
            get { return dataSlots[3].Color; }
            set { dataSlots[3].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data4
        {
            get { return dataSlots[3]; }
        }

        [DefaultValue(typeof(Color), "Chocolate")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data5Color
        {
            get { return dataSlots[4].Color; }
            set { dataSlots[4].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data5
        {
            get { return dataSlots[4]; }
        }

        [DefaultValue(typeof(Color), "MediumOrchid")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data6Color
        {
            get { return dataSlots[5].Color; }
            set { dataSlots[5].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data6
        {
            get { return dataSlots[5]; }
        }

        [DefaultValue(typeof(Color), "Purple")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data7Color
        {
            get { return dataSlots[6].Color; }
            set { dataSlots[6].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data7
        {
            get { return dataSlots[6]; }
        }

        [DefaultValue(typeof(Color), "Gold")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [LocalizedDescription("ProfileBox.DataColorDesc")]
        public Color Data8Color
        {
            get { return dataSlots[7].Color; }
            set { dataSlots[7].Color = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        [LocalizedDescription("ProfileBox.DataDesc")]
        public ProfileBoxDataSlot Data8
        {
            get { return dataSlots[7]; }
        }

        #endregion

        #region Obsolete properties

        [Obsolete]
        [HMIPortMoved("Data1Color")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Color ChartColor
        {
            // Alias of Data1Color; ShouldSerializeChartColor returns false so the designer never
            // writes it out.
            get { return dataSlots[0].Color; }
            set { dataSlots[0].Color = value; }
        }

        private bool ShouldSerializeChartColor()
        {
            return false;
        }

        [Obsolete]
        [HMIPortMoved("Data1")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ProfileBoxDataSlot Profile
        {
            // Alias of Data1, hidden from the designer and from editors.
            get { return dataSlots[0]; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            // The setter ignores assignments; painting uses axisColor instead of ForeColor.
            set { }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            // Background images are ignored since PaintAll fills every region with the background
            // brush.
            set { }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
            set { }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string Text
        {
            get { return base.Text; }
            // Assignments are ignored; the control draws no text from this property.
            set { }
        }

        #endregion
        #endregion

        /// <summary>
        /// Holds profile data slot.
        /// </summary>
        public class ProfileBoxDataSlot : IDisposable
        {
            /// <summary>
            /// The parent receives invalidation requests from this slot; handler holds the current
            /// primitive, whose type changes when a SetXxx call for another kind of data arrives.
            /// </summary>
            private ProfileBox parent;
            private Color color;
            private IProfileBoxPrimitive handler;
            /// <summary>
            /// Owned by the slot, created with each new handler and disposed when the handler type
            /// changes or the slot is disposed.
            /// </summary>
            private Pen pen;
            /// <summary>
            /// Cached domain of the handler in raw data units, compared by Update to decide between
            /// a full layout or a chart-only repaint; zero when empty or in overflow.
            /// </summary>
            private double domainStart;
            private double domainEnd;
            /// <summary>
            /// While set, IsEmpty returns true so the slot is skipped in the domain union and
            /// drawing; the parent shows the overflow message instead.
            /// </summary>
            private bool overflowMode;

            internal ProfileBoxDataSlot(ProfileBox parent, Color color)
            {
                if (parent == null)
                    throw new ArgumentNullException("parent");
                this.parent = parent;
                this.color = color;
            }

            public void Dispose()
            {
                handler = null;
                if (pen != null)
                {
                    pen.Dispose();
                    pen = null;
                }
            }

            /// <summary>
            /// Shortcut for <see cref="IProfileBoxPrimitive.IsEmpty"/>.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // A slot counts as empty without a handler, with an empty handler, or in
                    // overflow.
                    return handler == null || handler.IsEmpty || overflowMode;
                }
            }

            /// <summary>
            /// Returns overflow flag
            /// </summary>
            internal bool DataOverflow
            {
                get { return overflowMode; }
            }

            public double DomainStart
            {
                get { return domainStart; }
            }

            public double DomainEnd
            {
                get { return domainEnd; }
            }

            public Color Color
            {
                get { return color; }
                // Alpha is forced to 255; the existing pen is recolored in place, and the chart
                // repaints only if the slot has something to show.
                set
                {
                    if (value.A < 255)
                        value = Color.FromArgb(255, value);
                    if (color != value)
                    {
                        color = value;
                        if (pen != null)
                            pen.Color = color;
                        if (!IsEmpty)
                            parent.InvalidateProfileBox(false);
                    }
                }
            }

            internal void Draw(Graphics g, Rectangle chartRect, double domainStart, double domainScale, double vStart, double vScale)
            {
                if (IsEmpty)
                    return;
                handler.Draw(g, pen, chartRect, domainStart, domainScale, vStart, vScale);
            }

            internal bool Probe(double pos, double scale, ref double minValue, ref double maxValue, ref double domainBegin, ref double domainEnd)
            {
                // Only profile primitives answer probes; other kinds of data return false and are
                // ignored by PaintProbe.
                ProfileBoxProfilePrimitive profile = handler as ProfileBoxProfilePrimitive;
                if (profile == null)
                    return false;
                return profile.Probe(pos, scale, ref minValue, ref maxValue, ref domainBegin, ref domainEnd);
            }

            /// <summary>
            /// Returns requested <see cref="IProfileBoxPrimitive"/> typed instance, handle data property allocation and conversions between container types.
            /// </summary>
            private T GetTypedHandler<T>() where T : class, IProfileBoxPrimitive, new()
            {
                // Reuses the handler if it already has type T, keeping its pen. Otherwise the pen
                // is disposed, a layout update is requested if old data was visible, a fresh
                // handler replaces it, the cached domain is reset, and a 2-pixel pen is created by
                // the handler or as a default pen.
                T typedHandler = handler as T;
                if (typedHandler == null)
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                        pen = null;
                    }
                    if (!IsEmpty)
                        parent.InvalidateProfileBox(true);
                    handler = typedHandler = new T();
                    domainStart = 0.0;
                    domainEnd = 0.0;
                    var customPen = handler as ICustomPenCreator;
                    if (customPen != null)
                        pen = customPen.CreatePen(color, 2.0f);
                    if (pen == null)
                        pen = new Pen(color, 2.0f);
                }
                return typedHandler;
            }

            /// <summary>
            /// Clears the cached domain and sets the flag without touching the handler; a later
            /// Update with valid data in range clears overflow again.
            /// </summary>
            public void SetOverflow()
            {
                if (!overflowMode)
                {
                    domainStart = 0.0;
                    domainEnd = 0.0;
                    overflowMode = true;
                    parent.InvalidateProfileBox(true);
                }
            }

            /// <summary>
            /// Copies the handler's domain into the cache. A change over 1e-7, or leaving overflow,
            /// requests a full layout update; otherwise only the chart repaints. An empty handler
            /// clears cache and flag, and a domain outside DomainRangeLimit sets overflow.
            /// </summary>
            private void Update()
            {
                if (handler == null || handler.IsEmpty)
                {
                    if (domainStart != 0.0 || domainEnd != 0.0 || overflowMode)
                    {
                        domainStart = 0.0;
                        domainEnd = 0.0;
                        overflowMode = false;
                        parent.InvalidateProfileBox(true);
                    }
                }
                else
                {
                    double domainBegin = handler.DomainBegin;
                    double domainEnd = handler.DomainEnd;
                    if (Math.Abs(domainBegin - domainStart) > 1e-7 || 
                        Math.Abs(domainEnd - this.domainEnd) > 1e-7 || overflowMode)
                    {
                        // The range check applies only to non-reversed domains; reversed ones are
                        // stored as they are and handled by the union check in UpdateProfileState.
                        if (domainEnd >= domainBegin && (domainBegin < -DomainRangeLimit || domainEnd > DomainRangeLimit))
                        {
                            SetOverflow();
                            return;
                        }
                        this.domainStart = domainBegin;
                        this.domainEnd = domainEnd;
                        overflowMode = false;
                        parent.InvalidateProfileBox(true);
                    }
                    else
                        parent.InvalidateProfileBox(false);
                }
            }

            /// <summary>
            /// Counts above MaxArrayLength put the slot into overflow without loading. Otherwise
            /// the array handler is resized, each element is filled by the loader through its data
            /// interface, and the handler and slot are brought up to date in that order.
            /// </summary>
            private void LoadArray<PrimitiveType, LoaderType>(int count, Action<int, LoaderType> loader) 
                where PrimitiveType : class, IProfileBoxPrimitive, LoaderType, new()
                where LoaderType : class
            {
                if (count > MaxArrayLength)
                {
                    SetOverflow();
                    return;
                }
                var handler = GetTypedHandler<ProfileBoxPrimitivesArray<PrimitiveType>>();
                handler.Resize(count);
                for (int i = 0; i < count; i++)
                    loader(i, (LoaderType)(object)handler[i]);
                handler.Update();
                Update();
            }

            public void SetData(float[] data, double xOffset, double xScale)
            {
                // A null array is passed through to the profile handler; only arrays longer than
                // MaxProfileLength trigger overflow.
                if (data != null && data.Length > MaxProfileLength)
                {
                    SetOverflow();
                    return;
                }
                GetTypedHandler<ProfileBoxProfilePrimitive>().SetData(data, xOffset, xScale);
                Update();
            }

            public void SetData(IntPtr data, int size, double xOffset, double xScale)
            {
                // Only size is checked against the limit; the pointer and size are passed on to
                // the profile handler.
                if (size > MaxProfileLength)
                {
                    SetOverflow();
                    return;
                }
                GetTypedHandler<ProfileBoxProfilePrimitive>().SetData(data, size, xOffset, xScale);
                Update();
            }

            public void SetData(float[] data)
            {
                SetData(data, 0.0, 1.0);
            }

            public void SetData(IntPtr data, int size)
            {
                SetData(data, size, 0.0, 1.0);
            }

            public void SetProfile(AvlNet.Profile profile)
            {
                // A null profile loads a zero-length profile, which leaves the slot empty.
                if (profile == null)
                    SetData(IntPtr.Zero, 0);
                else
                    SetData(profile.Data, profile.Size, (double)profile.XOffset, (double)profile.XScale);
            }

            public void SetPoint2D(float x, float y)
            {
                // Replaces any other kind of data in this slot with a single point and updates the
                // cached domain.
                GetTypedHandler<ProfileBoxPoint2DPrimitive>().SetData(x, y);
                Update();
            }

            public void SetPoint2D(AvlNet.Point2D point)
            {
                SetPoint2D(point.X, point.Y);
            }

            public void SetCircle2D(float x, float y, float r)
            {
                // Replaces any other kind of data in this slot with a single circle.
                GetTypedHandler<ProfileBoxCircle2DPrimitive>().SetData(x, y, r);
                Update();
            }

            public void SetCircle2D(AvlNet.Circle2D circle)
            {
                SetCircle2D(circle.X, circle.Y, circle.Radius);
            }

            public void SetSegment2D(float x1, float y1, float x2, float y2)
            {
                // Replaces any other kind of data in this slot with a single segment.
                GetTypedHandler<ProfileBoxSegment2DPrimitive>().SetData(x1, y1, x2, y2);
                Update();
            }

            public void SetSegment2D(AvlNet.Point2D p1, AvlNet.Point2D p2)
            {
                SetSegment2D(p1.X, p1.Y, p2.X, p2.Y);
            }

            public void SetSegment2D(AvlNet.Segment2D segment)
            {
                SetSegment2D(segment.Point1, segment.Point2);
            }

            public void SetDomainScalarValue(float value)
            {
                // A single position on the domain axis; edges and ridges are loaded through this
                // by their point.
                GetTypedHandler<ProfileBoxDomainScalarPrimitive>().SetData(value);
                Update();
            }

            public void SetProfileEdge(AvlNet.ProfileEdge edge)
            {
                SetDomainScalarValue(edge.Point);
            }

            public void SetProfileRidge(AvlNet.ProfileRidge ridge)
            {
                SetDomainScalarValue(ridge.Point);
            }

            public void SetDomainRangeValue(float v1, float v2)
            {
                // A single domain interval from v1 to v2.
                GetTypedHandler<ProfileBoxDomainRangePrimitive>().SetData(v1, v2);
                Update();
            }

            public void SetScalarValue(double value)
            {
                // A single value; like every SetXxx, it replaces other data kinds in this slot.
                GetTypedHandler<ProfileBoxScalarPrimitive>().SetData(value);
                Update();
            }

            public void SetPoint2DArray(int count, Action<int, IPoint2DDataHandler> loader)
            {
                LoadArray<ProfileBoxPoint2DPrimitive, IPoint2DDataHandler>(count, loader);
            }

            /// <summary>
            /// Null lists throw; each point is copied into the array handler element by element.
            /// </summary>
            public void SetPoint2DArray(IList<AvlNet.Point2D> points)
            {
                if (points == null)
                    throw new ArgumentNullException("points");
                SetPoint2DArray(points.Count, (i, l) => l.SetData(points[i].X, points[i].Y));
            }

            public void SetCircle2DArray(int count, Action<int, ICircle2DDataHandler> loader)
            {
                LoadArray<ProfileBoxCircle2DPrimitive, ICircle2DDataHandler>(count, loader);
            }

            /// <summary>
            /// Null lists throw; each circle is copied as center and radius.
            /// </summary>
            public void SetCircle2DArray(IList<AvlNet.Circle2D> circles)
            {
                if (circles == null)
                    throw new ArgumentNullException("circles");
                SetCircle2DArray(circles.Count, (i, l) => l.SetData(circles[i].X, circles[i].Y, circles[i].Radius));
            }

            public void SetSegment2DArray(int count, Action<int, ISegment2DDataHandler> loader)
            {
                LoadArray<ProfileBoxSegment2DPrimitive, ISegment2DDataHandler>(count, loader);
            }

            /// <summary>
            /// Null lists throw; each segment is copied as its two end points.
            /// </summary>
            public void SetSegment2DArray(IList<AvlNet.Segment2D> segments)
            {
                if (segments == null)
                    throw new ArgumentNullException("segments");
                SetSegment2DArray(segments.Count, (i, l) =>
                {
                    var segment = segments[i];
                    l.SetData(segment.Point1.X, segment.Point1.Y, segment.Point2.X, segment.Point2.Y);
                });
            }

            public void SetDomainScalarValuesArray(int count, Action<int, IScalarFloatDataHandler> loader)
            {
                LoadArray<ProfileBoxDomainScalarPrimitive, IScalarFloatDataHandler>(count, loader);
            }

            /// <summary>
            /// Null lists throw; each float becomes one domain position.
            /// </summary>
            public void SetDomainScalarValuesArray(IList<float> values)
            {
                if (values == null)
                    throw new ArgumentNullException("values");
                SetDomainScalarValuesArray(values.Count, (i, l) => l.SetData(values[i]));
            }

            /// <summary>
            /// Each edge contributes only its point as a domain position.
            /// </summary>
            public void SetProfileEdgesArray(IList<AvlNet.ProfileEdge> edges)
            {
                if (edges == null)
                    throw new ArgumentNullException("edges");
                SetDomainScalarValuesArray(edges.Count, (i, l) => l.SetData(edges[i].Point));
            }

            /// <summary>
            /// Each ridge contributes only its point as a domain position.
            /// </summary>
            public void SetProfileRidgesArray(IList<AvlNet.ProfileRidge> ridges)
            {
                if (ridges == null)
                    throw new ArgumentNullException("ridges");
                SetDomainScalarValuesArray(ridges.Count, (i, l) => l.SetData(ridges[i].Point));
            }

            public void SetDomainRangeValuesArray(int count, Action<int, IFloatRangeDataHandler> loader)
            {
                LoadArray<ProfileBoxDomainRangePrimitive, IFloatRangeDataHandler>(count, loader);
            }

            /// <summary>
            /// Each section becomes a domain interval from Point1 to Point2.
            /// </summary>
            public void SetProfileSectionsArray(IList<AvlNet.ProfileSection> sections)
            {
                if (sections == null)
                    throw new ArgumentNullException("sections");
                SetDomainRangeValuesArray(sections.Count, (i, l) => l.SetData(sections[i].Point1, sections[i].Point2));
            }

            /// <summary>
            /// Each stripe becomes a domain interval from Point1 to Point2.
            /// </summary>
            public void SetProfileStripesArray(IList<AvlNet.ProfileStripe> stripes)
            {
                if (stripes == null)
                    throw new ArgumentNullException("stripes");
                SetDomainRangeValuesArray(stripes.Count, (i, l) => l.SetData(stripes[i].Point1, stripes[i].Point2));
            }

            public void SetDomainRangesArray(IList<AvlNet.Range> ranges)
            {
                if (ranges == null)
                    throw new ArgumentNullException("ranges");
                // Each range becomes the interval from Start to Start + Length.
                SetDomainRangeValuesArray(ranges.Count, (i, l) => {
                    var r = ranges[i];
                    l.SetData(r.Start, r.Start + r.Length);
                });
            }
        }

        /// <summary>
        /// Represents Vertical Axis limit line.
        /// </summary>
        public class ProfileBoxLimit : IDisposable
        {
            /// <summary>
            /// Null while the limit is in no collection; setting a parent and every property change
            /// repaint the chart of the current parent.
            /// </summary>
            private ProfileBox parent;
            /// <summary>
            /// Built lazily by the Pen getter and updated in place by the setters; disposing only
            /// drops it, and it is rebuilt on next use.
            /// </summary>
            private Pen pen;
            private decimal value = 0.0m;
            private Color color = Color.Black;
            private float lineWidth = 1.5f;
            private ProfileBoxLimitStyle style = ProfileBoxLimitStyle.Dash;

            /// <summary>
            /// Limits only affect the chart area, so no layout update is requested.
            /// </summary>
            private void OnPropertiesChanged()
            {
                if (parent != null)
                    parent.InvalidateProfileBox(false);
            }

            public void Dispose()
            {
                if (pen != null)
                {
                    pen.Dispose();
                    pen = null;
                }
            }

            /// <summary>
            /// Attaching to the current parent does nothing, and moving directly between two boxes
            /// throws, so callers detach with null first. Both the old and the new parent are
            /// repainted.
            /// </summary>
            internal void SetParent(ProfileBox parent)
            {
                if (this.parent == parent)
                    return;
                if (this.parent != null && parent != null)
                    throw new InvalidOperationException("Unable to insert ProfileBoxLimit object into two containers at once.");
                OnPropertiesChanged();
                this.parent = parent;
                OnPropertiesChanged();
            }

            /// <summary>
            /// The DashStyle cast is valid because ProfileBoxLimitStyle values equal the matching
            /// DashStyle values.
            /// </summary>
            internal Pen Pen
            {
                get
                {
                    if (pen == null)
                    {
                        pen = new Pen(color, lineWidth);
                        pen.DashStyle = (DashStyle)style;
                    }
                    return pen;
                }
            }

            [Browsable(true)]
            [DefaultValue(typeof(decimal), "0")]
            public decimal Value
            {
                get { return value; }
                // The value is in vertical axis units; PaintChart skips lines more than a line
                // width outside the visible range.
                set
                {
                    if (this.value != value)
                    {
                        this.value = value;
                        OnPropertiesChanged();
                    }
                }
            }

            [Browsable(true)]
            [DefaultValue(typeof(Color), "Black")]
            public Color Color
            {
                get { return color; }
                set
                {
                    // Alpha is forced to 255; an existing pen is recolored in place.
                    if (value.A != 255)
                        value = Color.FromArgb(255, value);
                    if (color != value)
                    {
                        color = value;
                        if (pen != null)
                            pen.Color = color;
                        OnPropertiesChanged();
                    }
                }
            }

            [Browsable(true)]
            [DefaultValue(1.5f)]
            [AmrTypeAttribute("Real", Min = 1.0, Max = 10.0)]
            public float LineWidth
            {
                get { return lineWidth; }
                set
                {
                    // NaN becomes the default 1.5, then the width is clamped to 1..10.
                    if (float.IsNaN(value))
                        value = 1.5f;
                    value = Math.Max(1f, Math.Min(10f, value));
                    if (lineWidth != value)
                    {
                        lineWidth = value;
                        if (pen != null)
                            pen.Width = lineWidth;
                        OnPropertiesChanged();
                    }
                }
            }

            [Browsable(true)]
            [DefaultValue(ProfileBoxLimitStyle.Dash)]
            public ProfileBoxLimitStyle Style
            {
                get { return style; }
                set
                {
                    // Undefined values fall back to Dash, so the cast to DashStyle always gets a
                    // matching value.
                    if (!Enum.IsDefined(typeof(ProfileBoxLimitStyle), value))
                        value = ProfileBoxLimitStyle.Dash;
                    if (style != value)
                    {
                        style = value;
                        if (pen != null)
                            pen.DashStyle = (DashStyle)style;
                        OnPropertiesChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Represents collection of Vertical Axis limit lines.
        /// </summary>
        public class ProfileBoxLimitsCollection : IList<ProfileBoxLimit>, System.Collections.IList
        {
            /// <summary>
            /// The collection owns its items: replaced, removed and cleared limits are detached and
            /// their pens disposed.
            /// </summary>
            private readonly ProfileBox parent;
            private readonly List<ProfileBoxLimit> items;

            internal ProfileBoxLimitsCollection(ProfileBox parent)
            {
                if (parent == null)
                    throw new ArgumentNullException("parent");
                this.parent = parent;
                this.items = new List<ProfileBoxLimit>(2);
            }

            /// <summary>
            /// Disposes only the pens of the items; they stay in the list and attached.
            /// </summary>
            internal void Dispose()
            {
                for (int i = 0; i < items.Count; i++)
                    items[i].Dispose();
            }

            private void OnCollectionChanged()
            {
                parent.InvalidateProfileBox(false);
            }

            public ProfileBoxLimit this[int index]
            {
                get { return items[index]; }
                set
                {
                    // The new item is attached before the old one is detached, so an item owned by
                    // another box throws before the list changes.
                    if (value == null)
                        throw new ArgumentNullException("value");
                    ProfileBoxLimit oldValue = items[index];
                    if ((object)oldValue != (object)value)
                    {
                        value.SetParent(parent);
                        oldValue.SetParent(null);
                        oldValue.Dispose();
                        items[index] = value;
                        OnCollectionChanged();
                    }
                }
            }

            public int Count
            {
                get { return items.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// Constructs <see cref="ProfileBoxLimit"/> object, adds it into collection and returns it.
            /// </summary>
            public ProfileBoxLimit Add()
            {
                // Creates a limit with default value, color, width and style, adds it and returns
                // it for configuration.
                ProfileBoxLimit limit = new ProfileBoxLimit();
                Add(limit);
                return limit;
            }

            /// <summary>
            /// Null and duplicates throw; SetParent throws for an item owned by another box before
            /// the list is changed.
            /// </summary>
            public void Add(ProfileBoxLimit item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (items.Contains(item))
                    throw new InvalidOperationException("Specified ProfileBoxLimit item is already added to the limits collection.");
                item.SetParent(parent);
                items.Add(item);
                OnCollectionChanged();
            }

            public void Clear()
            {
                // An empty collection returns early so no repaint is requested.
                if (items.Count == 0)
                    return;
                foreach (var item in items)
                {
                    item.SetParent(null);
                    item.Dispose();
                }
                items.Clear();
                OnCollectionChanged();
            }

            public bool Contains(ProfileBoxLimit item)
            {
                return items.Contains(item);
            }

            public void CopyTo(ProfileBoxLimit[] array, int arrayIndex)
            {
                items.CopyTo(array, arrayIndex);
            }

            public IEnumerator<ProfileBoxLimit> GetEnumerator()
            {
                return items.GetEnumerator();
            }

            public int IndexOf(ProfileBoxLimit item)
            {
                return items.IndexOf(item);
            }

            public void Insert(int index, ProfileBoxLimit item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (index < 0 || index > items.Count)
                    throw new ArgumentOutOfRangeException();
                if (items.Contains(item))
                    throw new InvalidOperationException("Specified ProfileBoxLimit item is already added to the limits collection.");
                item.SetParent(parent);
                items.Insert(index, item);
                OnCollectionChanged();
            }

            public bool Remove(ProfileBoxLimit item)
            {
                // Returns false for null or for items not in the list, with no repaint.
                if (item == null || !items.Remove(item))
                    return false;
                item.SetParent(null);
                item.Dispose();
                OnCollectionChanged();
                return true;
            }

            public void RemoveAt(int index)
            {
                // The item is removed first and then detached and disposed; a bad index throws
                // before anything changes.
                ProfileBoxLimit oldValue = items[index];
                items.RemoveAt(index);
                oldValue.SetParent(null);
                oldValue.Dispose();
                OnCollectionChanged();
            }

            #region IList and collection stuff

            /// <summary>
            /// Null passes through so the typed methods raise ArgumentNullException; other types
            /// raise ArgumentException.
            /// </summary>
            private ProfileBoxLimit MakeTyped(object value)
            {
                if (value == null)
                    return null;
                var typedItem = value as ProfileBoxLimit;
                if (!(value is ProfileBoxLimit))
                    throw new ArgumentException("Item set to ProfileBoxLimitsCollection collection must be of type ProfileBoxLimit.");
                return typedItem;
            }

            #region IList implementation

            bool System.Collections.IList.IsFixedSize
            {
                get { return false; }
            }

            object System.Collections.IList.this[int index]
            {
                get
                {
                    return this[index];
                }
                set
                {
                    this[index] = MakeTyped(value);
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return items.GetEnumerator();
            }

            /// <summary>
            /// Items are always appended, so the new index is Count - 1.
            /// </summary>
            int System.Collections.IList.Add(object value)
            {
                Add(MakeTyped(value));
                return items.Count - 1;
            }

            bool System.Collections.IList.Contains(object value)
            {
                // A non-limit object becomes null and is reported as not contained.
                return Contains(value as ProfileBoxLimit);
            }

            int System.Collections.IList.IndexOf(object value)
            {
                return IndexOf(value as ProfileBoxLimit);
            }

            void System.Collections.IList.Insert(int index, object value)
            {
                Insert(index, MakeTyped(value));
            }

            void System.Collections.IList.Remove(object value)
            {
                // Non-limit objects become null and are ignored by the typed Remove.
                Remove(value as ProfileBoxLimit);
            }

            #endregion

            #region ICollection implementation

            object System.Collections.ICollection.SyncRoot
            {
                // Delegates to the inner list's ICollection members.
                get { return ((System.Collections.ICollection)items).SyncRoot; }
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get { return ((System.Collections.ICollection)items).IsSynchronized; }
            }

            void System.Collections.ICollection.CopyTo(Array array, int index)
            {
                ((System.Collections.ICollection)items).CopyTo(array, index);
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Layout sizing mode.
        /// </summary>
        public enum SizeMode
        {
            /// <summary>
            /// Always fits full domain width.
            /// </summary>
            Fit,
            /// <summary>
            /// Enterely controls by user.
            /// </summary>
            Manual,
            /// <summary>
            /// Same as <see cref="SizeMode.Manual"/>, but always shows right part of domain range,
            /// so all appended primitives are automatically scrolled.
            /// </summary>
            ManualRightAlign,
        }

        /// <summary>
        /// Specifies limit line draw style.
        /// </summary>
        public enum ProfileBoxLimitStyle
        {
            /// <summary>
            /// Each member takes the numeric value of the matching DashStyle, which the Pen getter
            /// and Style setter cast to directly.
            /// </summary>
            Solid = (int)DashStyle.Solid,
            Dash = (int)DashStyle.Dash,
            Dot = (int)DashStyle.Dot,
            DashDot = (int)DashStyle.DashDot,
            DashDotDot = (int)DashStyle.DashDotDot,
        }
    }
}
