/*
 * Provides a rotary input control: it draws a round knob with a tick scale and optional number
 * labels over a 300-degree arc, and lets the user drag the pointer with the left mouse button to
 * change a decimal Value between Minimum and Maximum. The setters for Value, Minimum, Maximum and
 * SnapToScale clamp the value, recompute knobAngle through setKnobFromValue, repaint, and raise
 * either ValueChanged or the interface-only change event. Dragging adds up angle differences
 * between mouse moves into userAngle, so the value follows how far the pointer turns rather than
 * where it sits. Between BeginInit and EndInit the setters store raw values, and EndInit
 * validates, clamps and raises the event once. The scale font is cached and released whenever
 * size, font, range or label step changes, so OnPaint rebuilds it; LocalizationManager supplies
 * localized error and description strings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using HMI.Controls;

namespace HMI.Controls
{
	/// <summary>
	/// A simple input control that used an analogic Input Widget.
	/// </summary>
	[ToolboxBitmap(typeof(Knob), "Knob.png")]
	[DefaultEvent("ValueChanged"), DefaultProperty("Value"), LocalizedDescription("Knob.Desc")]
	public class Knob : Control, ISupportInitialize, IValueSourceControl
	{
		#region const object section

		/// <summary>
		/// Upper bound on tick marks: OnPaint doubles the tick step until the range divided by the
		/// step is at most this.
		/// </summary>
		private const int MaxScalePoints = 100;

		/// <summary>
		/// Upper bound on number labels; OnPaint halves the label count and doubles the label step
		/// until it fits.
		/// </summary>
		private const int MaxScaleNumbers = 20;

		/// <summary>
		/// Arc start in degrees, where 0 is the +x axis and positive turns clockwise on screen;
		/// -240 is the lower-left point, the same as 120.
		/// </summary>
		private const int MinPosAngle = -240;

		/// <summary>
		/// Arc end (lower right); the sweep from MinPosAngle runs 300 degrees clockwise through the
		/// top.
		/// </summary>
		private const int MaxPosAngle = 60;

		/// <summary>
		/// Fraction of knobArea width kept for the label band; it is also used to size and place
		/// the labels.
		/// </summary>
		private const float scaleNumbersSpace = 0.25f;

		/// <summary>
		/// Fraction of the radius left outside the grab circle when numbers are hidden; see
		/// currentKnobRadius.
		/// </summary>
		private const float scaleLinesSpace = 0.1f;

		#endregion
		#region public attribute section

		/// <summary>
		/// Occurs when the value of the Value property is changed.
		/// </summary>
		[HMIBrowsable(true)]
		[Category("Property Changed"), Browsable(true)]
		public event EventHandler ValueChanged;
		#endregion


		#region commodity private fields

		/// <summary>
		/// Set by BeginInit and cleared by EndInit; while set, the setters store values without
		/// clamping, range checks or events.
		/// </summary>
		private bool isInitializing = false;

		private decimal maximum = 100;
		private decimal minimum = 0;
		private decimal value = 0;
		private bool showNumbers = false;
		private bool snapToScale = false;

		/// <summary>
		/// Tick spacing and snap step, in value units.
		/// </summary>
		private decimal scaleChange = 10;
		/// <summary>
		/// Spacing between number labels, in value units.
		/// </summary>
		private decimal numberChange = 20;

		#endregion

		#region toolkit fields

		/// <summary>
		/// Lazily built label font; null means OnPaint must measure and create it again.
		/// </summary>
		private Font scaleFont = null;
		private StringFormat scaleStringFormat;

		#endregion

		#region work support fields

		/// <summary>
		/// Unsnapped angle built up while dragging; with snapping on it can differ from knobAngle.
		/// </summary>
		private double userAngle = MinPosAngle;
		/// <summary>
		/// Angle at which the pointer is drawn, always kept within MinPosAngle..MaxPosAngle.
		/// </summary>
		private double knobAngle = MinPosAngle;

		/// <summary>
		/// Largest square centred in the client area; all drawing and hit tests use its centre.
		/// </summary>
		private Rectangle knobArea;

		/// <summary>
		/// Color.Empty means the colour getters return a fallback.
		/// </summary>
		private Color _knobColor;
		private Color _scaleColor;
		private Color _pointerColor;

		/// <summary>
		/// Null when the last mouse position was too near the centre to give a usable angle, so the
		/// next move applies no rotation.
		/// </summary>
		private double? mousePreviousAngle = 0;
		private bool mouseDown = false;

		#endregion

		#region inizialization

		/// <summary>
		/// Initializes a new instance of the Knob class.
		/// </summary>
		public Knob()
		{
			DoubleBuffered = true;
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ContainerControl, false);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);

			_knobColor = Color.Empty;
			_scaleColor = Color.Empty;
			_pointerColor = Color.Empty;

			scaleStringFormat = new StringFormat()
			{
				Alignment = StringAlignment.Center,
				LineAlignment = StringAlignment.Center,
				FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
			};

			// Computes the first knobArea from the current size; OnSizeChanged keeps it up to date
			// after that.
			calculateKnobArea();
		}

		#endregion

		#region override base class section

		/// <summary>
		/// Gets the size and type of the input Control instance when first added to the System.Windows.Forms.Control.ControlCollection. The default is Size(100, 100).
		/// </summary>
		protected override Size DefaultSize
		{
			get
			{
				return new Size(100, 100);
			}
		}

		/// <summary>
		/// Release the allocated resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				releaseFont();
				if (scaleStringFormat != null)
				{
					scaleStringFormat.Dispose();
					scaleStringFormat = null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region new public property and related methods

		[HMIBrowsable(true)]
		[Category("Data")]
		[Browsable(true)]
		[LocalizedDescription("Knob.ValueDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		[HMIStatePort]
		public decimal Value
		{
			get
			{
				return value;
			}

			set
			{
				// Clamping works for reversed ranges too: with Minimum 100, Maximum 0 and input
				// 150, the first step gives max(0,150)=150 and the second gives min(100,150)=100.
				if (this.value != value)
				{
					// The raw value is kept here and clamped in EndInit, once both range ends are
					// known.
					if (isInitializing)
					{	// simply set value
						this.value = value;
						return;
					}

					this.value = Math.Max(Math.Min(minimum, maximum), value);
					this.value = Math.Min(Math.Max(minimum, maximum), this.value);
					setKnobFromValue();
					Invalidate();

					OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Designer hooks for Value: it is serialized only when non-zero, and Reset assigns 0
		/// through the setter.
		/// </summary>
		private bool ShouldSerializeValue()
		{
			return value != 0;
		}

		private void ResetValue()
		{
			this.Value = 0;
		}
		#endregion
		#region private methods
		/// <summary>
		/// Raises the ValueChanged event.
		/// </summary>
		protected void OnValueChanged()
		{
			// Both the public event and the interface-only event fire, so listeners of either see
			// every value change.
			if (ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);

			if (autoSourceValueChanged != null)
				autoSourceValueChanged(this, EventArgs.Empty);
		}
		#endregion

		#region IValueSourceControl Members

		String IValueSourceControl.GetValue()
		{
			// Whole-number text is used when snapping on integer steps from an integer minimum:
			// step 5 from 0 gives "N0". Otherwise the width of the range picks the decimals: 1000
			// or more gives N0, 100 gives F1, 10 gives F2, and smaller gives F3.
			if (snapToScale && scaleChange >= 1 && decimal.Truncate(scaleChange) == scaleChange && decimal.Truncate(minimum) == minimum)
				return value.ToString("N0");

			decimal dist = Math.Abs(maximum - minimum);
			if (dist >= 1000)
			{
				return value.ToString("N0");
			}
			else if (dist >= 100)
				return value.ToString("F1");
			else if (dist >= 10)
				return value.ToString("F2");
			else
				return value.ToString("F3");
		}

		/// <summary>
		/// Backing field for the explicit IValueSourceControl.ValueChanged, so it doesn't clash
		/// with the public event of the same name.
		/// </summary>
		private event EventHandler autoSourceValueChanged;

		/// <summary>
		/// Fired when the value of the GetValue method is changed
		/// </summary>
		event EventHandler IValueSourceControl.ValueChanged
		{
			add
			{
				autoSourceValueChanged += value;
			}
			remove
			{
				autoSourceValueChanged -= value;
			}
		}

		/// <summary>
		/// Raised when the text from GetValue may change although Value did not, such as a new
		/// range width or a new step.
		/// </summary>
		private void OnAutoSourceValueChanged()
		{
			if (autoSourceValueChanged != null)
				autoSourceValueChanged(this, EventArgs.Empty);
		}

		#endregion

		#region new public properties and related methods

		[HMIBrowsable(true)]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Behavior")]
		[Browsable(true)]
		[LocalizedDescription("Knob.MinimumDesc")]
		[HMIPortProperty(HMIPortDirection.Input)]
		public decimal Minimum
		{
			get
			{
				return minimum;
			}
			set
			{
				if (isInitializing)
					minimum = value;
				else
				{
					// The check runs before assignment, so a rejected value leaves the range as it
					// was; ends closer than 0.001 are refused.
					if (Math.Abs(maximum - value) < new decimal(0.001))
					{
						throw new ArgumentException(LocalizationManager.GetString("Knob.MinimumErr"));
					}
					if (minimum != value)
					{
						minimum = value;

						// normalization of the current value
						if ((minimum < maximum) && (this.value < minimum))
						{
							this.value = minimum;
							OnValueChanged();
						}
						else if ((minimum > maximum) && (this.value > minimum))
						{
							this.value = minimum;
							OnValueChanged();
						}
						else
							OnAutoSourceValueChanged();

						// Label text and the pointer angle both depend on the range, so the font
						// is released and the angle recomputed.
						releaseFont();
						setKnobFromValue();
						Invalidate();
					}
				}
			}
		}

		private bool ShouldSerializeMinimum()
		{
			return minimum != 0;
		}

		private void ResetMinimum()
		{
			this.Minimum = 0;
		}

		[HMIBrowsable(true)]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Behavior")]
		[Browsable(true)]
		[LocalizedDescription("Knob.MaximumDesc")]
		[HMIPortProperty(HMIPortDirection.Input)]
		public decimal Maximum
		{
			get
			{
				return maximum;
			}
			set
			{
				if (isInitializing)
					maximum = value;
				else
				{
					// Same check as Minimum, mirrored for the upper end.
					if (Math.Abs(value - minimum) < new decimal(0.001))
					{
						throw new ArgumentException(LocalizationManager.GetString("Knob.MaximumErr"));
					}
					if (maximum != value)
					{
						maximum = value;

						// normalization of the current value
						if ((minimum < maximum) && (this.value > maximum))
						{
							this.value = maximum;
							OnValueChanged();
						}
						else if ((minimum > maximum) && (this.value < maximum))
						{
							this.value = maximum;
							OnValueChanged();
						}
						else
							OnAutoSourceValueChanged();

						releaseFont();
						setKnobFromValue();
						Invalidate();
					}
				}
			}
		}

		private bool ShouldSerializeMaximum()
		{
			return maximum != 100;
		}

		private void ResetMaximum()
		{
			this.Maximum = 100;
		}

		[HMIBrowsable(true)]
		[Category("Behavior")]
		[Browsable(true)]
		[AmrType("Real", Min = 0.01)]
		[LocalizedDescription("Knob.ScaleChangeDesc")]
		public decimal ScaleChange
		{
			get
			{
				return scaleChange;
			}
			set
			{
				// Steps below 0.001 are refused even during initialization; a valid change affects
				// GetValue formatting, so the interface event is raised.
				if (value < 0.001m)
					throw new ArgumentException(LocalizationManager.GetString("Knob.ScaleChangeErr"));

				if (scaleChange != value)
				{
					scaleChange = value;
					if (!isInitializing)
					{
						this.OnAutoSourceValueChanged();
						Invalidate();
					}
				}
			}
		}

		private bool ShouldSerializeScaleChange()
		{
			return scaleChange != 10;
		}

		private void ResetScaleChange()
		{
			this.ScaleChange = 10;
		}

		[HMIBrowsable(true)]
		[Category("Behavior")]
		[Browsable(true)]
		[AmrType("Real", Min = 0.01)]
		[LocalizedDescription("Knob.NumberChangeDesc")]
		public decimal NumberChange
		{
			get
			{
				return numberChange;
			}
			set
			{
				if (value < 0.001m)
					throw new ArgumentException(LocalizationManager.GetString("Knob.NumberChangeErr"));

				if (numberChange != value)
				{
					numberChange = value;
					// The font is released even while initializing, because the label set and
					// their widths depend on this step.
					releaseFont();
					if (!isInitializing)
						Invalidate();
				}
			}
		}

		private bool ShouldSerializeNumberChange()
		{
			return numberChange != 20;
		}

		private void ResetNumberChange()
		{
			this.NumberChange = 20;
		}

		[DefaultValue(false)]
		[HMIBrowsable(true)]
		[Category("Appearance")]
		[Browsable(true)]
		[LocalizedDescription("Knob.ShowNumbersDesc")]
		public bool ShowNumbers
		{
			get
			{
				return showNumbers;
			}
			set
			{
				if (value != showNumbers)
				{
					// Only a repaint is needed; the font size comes from knobArea width whether or
					// not numbers are shown.
					showNumbers = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(false)]
		[HMIBrowsable(true)]
		[Category("Behavior")]
		[Browsable(true)]
		[LocalizedDescription("Knob.SnapToScaleDesc")]
		public bool SnapToScale
		{
			get
			{
				return snapToScale;
			}
			set
			{
				if (snapToScale != value)
				{
					snapToScale = value;
					if (!isInitializing)
					{
						// Turning snapping on floors the value to a step counted from Minimum:
						// with Minimum 0, step 10 and value 37, floor(3.7)=3 gives 30. Assigning
						// through Value clamps it and raises ValueChanged if it moved.
						if (snapToScale)
						{
							if (scaleChange >= 0.001m)
								Value = decimal.Floor((this.value - minimum) / scaleChange) * scaleChange + minimum;
						}
						OnAutoSourceValueChanged();
					}
				}
			}
		}

		[DefaultValue(typeof(Color), "ControlDark")]
		[HMIBrowsable(true)]
		[Category("Appearance")]
		[Browsable(true)]
		[LocalizedDescription("Knob.KnobColorDesc")]
		public Color KnobColor
		{
			get
			{
				// Empty falls back to ControlDark, and this also matches the DefaultValue
				// attribute.
				if (_knobColor.IsEmpty)
					return SystemColors.ControlDark;
				else
					return _knobColor;
			}
			set
			{
				if (value != _knobColor)
				{
					_knobColor = value;
					Invalidate();
				}
			}
		}

		private bool ShouldSerializeKnobColor()
		{
			return !_knobColor.IsEmpty;
		}

		private void ResetKnobColor()
		{
			KnobColor = Color.Empty;
		}

		[HMIBrowsable(true)]
		[Category("Appearance")]
		[Browsable(true)]
		[LocalizedDescription("Knob.ScaleColorDesc")]
		public Color ScaleColor
		{
			get
			{
				// Empty follows the parent's ForeColor, or ControlText when there is no parent;
				// OnParentForeColorChanged repaints for this reason.
				if (_scaleColor.IsEmpty)
					if (this.Parent == null)
						return SystemColors.ControlText;
					else
						return this.Parent.ForeColor;
				else
					return _scaleColor;
			}
			set
			{
				if (value != _scaleColor)
				{
					_scaleColor = value;
					Invalidate();
				}
			}
		}

		private bool ShouldSerializeScaleColor()
		{
			return !_scaleColor.IsEmpty;
		}

		private void ResetScaleColor()
		{
			this.ScaleColor = Color.Empty;
		}

		[HMIBrowsable(true)]
		[Category("Appearance")]
		[Browsable(true)]
		[LocalizedDescription("Knob.PointerColorDesc")]
		public Color PointerColor
		{
			get
			{
				// Same fallback as ScaleColor.
				if (_pointerColor.IsEmpty)
					if (this.Parent == null)
						return SystemColors.ControlText;
					else
						return this.Parent.ForeColor;
				else
					return _pointerColor;
			}
			set
			{
				if (value != _pointerColor)
				{
					_pointerColor = value;
					Invalidate();
				}
			}
		}

		private bool ShouldSerializePointerColor()
		{
			return !_pointerColor.IsEmpty;
		}

		private void ResetPointerColor()
		{
			this.PointerColor = Color.Empty;
		}


		/// <summary>
		/// Redeclared only to add HMI attributes; disabling cancels any drag in OnEnabledChanged.
		/// </summary>
		[HMIBrowsable(true)]
		[Browsable(true)]
		[HMIPortProperty(HMIPortDirection.Input)]
		public new bool Enabled
		{
			get { return base.Enabled; }
			set { base.Enabled = value; }
		}

		#endregion
		#region nascondo quelle proprietà di Control che non servono

		/// <summary>
		/// Override
		/// </summary>
		[HMIBrowsable(false),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Color ForeColor
		{
			// Hidden from the designer and property grid because painting uses ScaleColor and
			// PointerColor, not ForeColor.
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
		/// Override
		/// </summary>
		[HMIBrowsable(false),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
		/// Override
		/// </summary>
		[HMIBrowsable(false),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
		/// Override
		/// </summary>
		[HMIBrowsable(false),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

		#region ISupportInitialize Members

		/// <summary>
		/// Indicates that the initialization process is starting
		/// </summary>
		public void BeginInit()
		{
			isInitializing = true;
		}

		/// <summary>
		/// Indicates that the initialization process has ended with success
		/// </summary>
		public void EndInit()
		{
			// Throws before clearing isInitializing, so a bad range leaves the control in
			// initialization mode.
			if (Math.Abs(maximum - minimum) < 0.001m)
			{
				throw new ArgumentException("Bad control initialization, value of Minimum must be different that value of Maximum.");
			}

			isInitializing = false;
			// Same two-step clamp as the Value setter; ValueChanged fires here even when the value
			// is unchanged.
			value = Math.Max(Math.Min(maximum, minimum), value);
			value = Math.Min(Math.Max(maximum, minimum), value);
			setKnobFromValue();
			OnValueChanged();
			Invalidate();
		}

		#endregion

		#region core and support methods

		/// <summary>
		/// Determines the knob area.
		/// </summary>
		private void calculateKnobArea()
		{
			// A 200x100 client area gives Rectangle(50, 0, 100, 100), the centred square.
			if (ClientRectangle.Width > ClientRectangle.Height)
			{
				knobArea = new Rectangle((ClientRectangle.Width - ClientRectangle.Height) / 2, 0,
					ClientRectangle.Height, ClientRectangle.Height);
			}
			else
			{
				knobArea = new Rectangle(0, (ClientRectangle.Height - ClientRectangle.Width) / 2,
					ClientRectangle.Width, ClientRectangle.Width);
			}
		}

		/// <summary>
		/// Set the knobAngle value from the <see cref="Value"/> value.
		/// </summary>
		private void setKnobFromValue()
		{
			// perc runs from 0 to 1 for reversed ranges too, because the numerator and denominator
			// share a sign. Example: 0..100 and value 25 give -240 + 300*0.25 = -165. The setters
			// and EndInit keep the denominator at least 0.001.
			double perc = (double)(this.value - this.minimum) / (double)(this.maximum - this.minimum);
			knobAngle = MinPosAngle + (MaxPosAngle - MinPosAngle) * perc;
			// Clamping keeps the pointer on the arc if perc falls outside 0..1.
			knobAngle = Math.Max(MinPosAngle, Math.Min(MaxPosAngle, knobAngle));
		}

		/// <summary>
		/// Raises the OnSizeChanged event
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// A new size moves the centre and changes label sizing, so the area is recomputed and
			// the font dropped.
			calculateKnobArea();
			releaseFont();
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// Transforms a floating point vector expressed in this control reference to a vector angle, in degrees.
		/// knobArea center is the vector origin.
		/// Clockwise angles are positive.
		/// Degree 0 is aligned with positive x axis.
		/// An angle value is expressed in the range [0..360).
		/// </summary>
		/// <param name="vector"></param>
		/// <returns></returns>
		private double vectorToAngle(PointF vector)
		{
			// Each branch measures from the axis that starts its quadrant and adds that axis's
			// angle, so the result falls in [0, 360). Examples: (0, 5) gives 90, straight down on
			// screen; (-1, -1) gives 45 + 180 = 225.
			double ret;
			if (vector.Y > 0)
			{
				if (vector.X > 0)       // 1st quad
					ret = Math.Atan2(vector.Y, vector.X);
				else if (vector.X < 0)  // 2nd quad
					ret = Math.Atan2(-vector.X, vector.Y) + Math.PI / 2;
				else                    // y axis
					ret = Math.PI / 2;
			}
			else if (vector.Y < 0)
			{
				if (vector.X > 0)       // 4th quad
					ret = Math.Atan2(vector.X, -vector.Y) + 3 * Math.PI / 2;
				else if (vector.X < 0)  // 3rd quad
					ret = Math.Atan2(-vector.Y, -vector.X) + Math.PI;
				else                    // - y axis
					ret = 3 * Math.PI / 2;
			}
			else
			{
				if (vector.X < 0)           // -x axis
					ret = Math.PI;
				else                        // 0
					ret = 0;
			}

			return ret * 180 / Math.PI;
		}

		/// <summary>
		/// See <see cref="vectorToAngle"/>.
		/// </summary>
		private PointF pointToAngularVector(Point p)
		{
			// The centre of knobArea; the result is p relative to that centre.
			PointF rca = new PointF(0.5F * (this.knobArea.Left + this.knobArea.Right),
				0.5F * (this.knobArea.Top + this.knobArea.Bottom));
			return new PointF(p.X - rca.X, p.Y - rca.Y);
		}

		/// <summary>
		/// Calculates the knob curren radius
		/// </summary>
		private double currentKnobRadius
		{
			get
			{
				// Grab radius: with a 100 px square it is 32.5 px when numbers show and 45 px when
				// they don't.
				return knobArea.Width * 0.5 * (1 - (showNumbers ? 0.35f : scaleLinesSpace));
			}
		}

		/// <summary>
		/// Raises the MouseDown event
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only a left press inside the square starts handling. A press in the square but
			// outside the grab circle is taken without starting a drag.
			if (Enabled && !mouseDown && e.Button == MouseButtons.Left && knobArea.Contains(e.Location))
			{
				Focus();

				PointF p = pointToAngularVector(e.Location);
				double r = Math.Sqrt(p.X * p.X + p.Y * p.Y);
				if (r <= currentKnobRadius)
				{
					// Within 15% of the radius the angle is too unstable, so no reference angle is
					// kept.
					if (r > currentKnobRadius * 0.15)
						mousePreviousAngle = vectorToAngle(p);
					else				// pointer in the center
						mousePreviousAngle = null;
					// Dragging starts from the drawn angle, so the knob doesn't jump to the mouse
					// position.
					userAngle = knobAngle;
					mouseDown = true;
				}
			}
			else
			{
				base.OnMouseDown(e);
				return;
			}

		}

		/// <summary>
		/// Raises the MouseUp event
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (mouseDown && e.Button == MouseButtons.Left)
				mouseDown = false;
			else
				base.OnMouseUp(e);
		}

		/// <summary>
		/// Raises the MouseMove event
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			PointF ap = pointToAngularVector(e.Location);
			double pr = Math.Sqrt(ap.X * ap.X + ap.Y * ap.Y);
			if (mouseDown && ((e.Button & MouseButtons.Left) != 0))
			{
				// Within 6 px of the centre the angle is dropped, so the next move farther out
				// sets a new reference instead of causing a jump.
				if (pr < 6)
				{
					mousePreviousAngle = null;
				}
				else
				{
					double mouseCurrentAngle = vectorToAngle(ap); 
					if (mousePreviousAngle.HasValue)
					{
						// Crossing the 0/360 seam: moving from 350 to 10 gives -340, which is
						// corrected to +20.
						double dangle = mouseCurrentAngle - mousePreviousAngle.Value;
						
						// correct angle continuity
						if (dangle > 180)
							dangle -= 360;
						else if (dangle < -180)
							dangle += 360;

						userAngle += dangle;
						// Turning past an end stop is discarded, so reversing direction moves the
						// knob back at once.
						userAngle = Math.Max(MinPosAngle, Math.Min(MaxPosAngle, userAngle));

						// Ignores tiny movements, so a nearly still mouse raises no events.
						if (Math.Abs(userAngle - knobAngle) > 0.0005)
						{
							double perc = (userAngle - MinPosAngle) / (MaxPosAngle - MinPosAngle);
							if (snapToScale && scaleChange >= 0.001m)
							{
								// The value is built from the unsnapped angle, then rounded to a
								// step: with 0..100, step 10 and perc 0.47, v = 47 and
								// round(4.7)=5 gives 50. decimal.Round uses banker's rounding, so
								// 4.5 becomes 4. userAngle stays unsnapped, so slow drags still
								// add up.
								decimal v = (decimal)((double)(maximum - minimum) * perc);
								v = decimal.Round(v / scaleChange) * scaleChange;
								this.value = Math.Max(Math.Min(this.minimum, this.maximum), Math.Min(Math.Max(this.minimum, this.maximum), v + minimum));
								setKnobFromValue();
							}
							else
							{
								knobAngle = userAngle;
								// Without snapping, the pointer follows the drag exactly and the
								// value is linear in the angle.
								this.value = minimum + (decimal)((double)(maximum - minimum) * perc);
							}

							Invalidate();
							OnValueChanged();
						}
					}
					mousePreviousAngle = mouseCurrentAngle;
				}
			}
			else
				this.Cursor = (pr < currentKnobRadius && Enabled ? Cursors.Hand : DefaultCursor);

			base.OnMouseMove(e);
		}

		/// <summary>
		/// Raises the Leave event.
		/// </summary>
		protected override void OnLeave(EventArgs e)
		{
			Invalidate();
			base.OnLeave(e);
		}

		/// <summary>
		/// Raises the Enter event.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			Invalidate();
			base.OnEnter(e);
		}

		/// <summary>
		/// Raises the EnabledChanged event.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			// Cancels any drag, so a knob disabled mid-drag doesn't keep following the mouse.
			this.mouseDown = false;
			this.Invalidate();
			base.OnEnabledChanged(e);
		}

		/// <summary>
		/// Determine a point located at a certain angle and distance from a given point.
		/// </summary>
		private PointF angularPoint(PointF center, double angle, double radius)
		{
			// Because screen y grows downward, a positive angle goes clockwise, matching
			// vectorToAngle.
			double aRad = angle * Math.PI / 180;
			return new PointF((float)(center.X + Math.Cos(aRad) * radius),
							 (float)(center.Y + Math.Sin(aRad) * radius));
		}

		/// <summary>
		/// Draws a line in the scale area (i.e. draws a scale line).
		/// </summary>
		private void drawScaleLine(Graphics g, PointF center, double radius, double length, double angle, Pen pen)
		{
			// length is a fraction of radius: with radius 50 and length 0.08, the tick runs from
			// 46 to 49.75 px from the centre.
			double r1 = (1d - length) * radius;
			double r2 = radius - scaleNumbersSpace;

			PointF p1 = angularPoint(center, angle, r1);
			PointF p2 = angularPoint(center, angle, r2);

			g.DrawLine(pen, p1, p2);
		}

		/// <summary>
		/// Create a new color from the given colors and alpha factor passed.
		/// </summary>
		private Color BlendColors(Color c1, Color c2, float alpha)
		{
			// alpha is the weight of c1, and c1's alpha channel is kept: a 0.5 blend of black and
			// white gives 127 per channel.
			return Color.FromArgb(c1.A, (int)(c1.R * alpha + c2.R * (1 - alpha)), (int)(c1.G * alpha + c2.G * (1 - alpha)), (int)(c1.B * alpha + c2.B * (1 - alpha)));
		}

		#region on paint

		/// <summary>
		/// Raises the Paint event
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Drawing order: designer border, ticks, labels, knob body, pointer, then highlight;
			// later layers cover earlier ones.
			base.OnPaint(e);
			Graphics g = e.Graphics;

			if (this.DesignMode)
				using (Pen dashPen = new Pen(SystemColors.ControlText))
				{
					dashPen.DashStyle = DashStyle.Dash;
					g.DrawRectangle(dashPen, 0, 0, Width - 1, Height - 1);
				}

			g.InterpolationMode = InterpolationMode.HighQualityBilinear;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.CompositingQuality = CompositingQuality.HighQuality;

			// Knob radius: a 100 px square gives 45 px with numbers off and 33.75 px with numbers
			// on; below 2 px nothing but the border is drawn.
			float knRad = knobArea.Width * 0.5f;
			if (showNumbers) knRad *= 0.75f;
			knRad *= 0.9f;

			if (knRad < 2)
				return;

			// Radius of the tick ring, which sits just outside the knob body.
			float scRad = knobArea.Width * 0.5f;
			if (showNumbers) scRad *= 0.75f;
			PointF knCenter = new PointF(0.5f * (knobArea.Left + knobArea.Right), 0.5f * (knobArea.Top + knobArea.Bottom));
			RectangleF knRect = RectangleF.FromLTRB(knCenter.X - knRad, knCenter.Y - knRad, knCenter.X + knRad, knCenter.Y + knRad);
			decimal dist = Math.Abs(maximum - minimum);
			// Disabled ticks and labels are shown half-blended into BackColor.
			Color txtCol = Enabled ? ScaleColor : BlendColors(ScaleColor, BackColor, 0.5f);

			// draw scale
			decimal unit = scaleChange;
			// A step that is too small or larger than the range leaves just the two end ticks. A
			// range of 1000 with step 1 doubles to 16, since 1000/8 = 125 is still over 100.
			if (unit < 0.001m || unit > dist)
				unit = dist;
			while (dist / unit > MaxScalePoints)
				unit *= 2;

			using (Pen p = new Pen(txtCol, 1 + knRad / 80))
			{
				// Ticks are counted from the Minimum end; a tick falls on the far end only when
				// the range is a multiple of the step.
				for (decimal pp = 0; pp <= dist; pp += unit)
				{
					double aa = MinPosAngle + (MaxPosAngle - MinPosAngle) * (double)pp / (double)dist;
					drawScaleLine(g, knCenter, scRad, 0.1f * (showNumbers ? 0.65 : 0.8), aa, p);
				}
			}

			// draw numbers
			if (showNumbers)
			{
				// Makes labels count in the range's direction: Minimum 100 and Maximum 0 give
				// labels 100, 80, and so on.
				int revert = (maximum > minimum ? 1 : -1);

				decimal fontUnit = numberChange;
				if (fontUnit < 0.001m || fontUnit > dist)
					fontUnit = dist;
				// A range of 100 with step 20 gives 5 intervals and 6 labels; step 3 gives 33,
				// halved to 16 with step 6, so the last label is 96.
				int nmb = (int)Math.Floor(dist / fontUnit);
				while (nmb > MaxScaleNumbers)
				{
					nmb /= 2;
					fontUnit *= 2;
				}

				if (scaleFont == null)
				{

					// Starting size for a 100 px square is 100*0.25*0.5*0.6 = 7.5.
					scaleFont = new Font(base.Font.FontFamily, knobArea.Width * scaleNumbersSpace * 0.5f * 0.6f, base.Font.Style);

					double totw = 0f;
					for (int i = 0; i <= nmb; i++)
					{
						decimal scaleV = Math.Min(dist, i * fontUnit) * revert + minimum;
						totw += g.MeasureString(scaleV.ToString("0.###"), scaleFont).Width;
					}

					// Average label width, measured with this Graphics, is compared with 1.2 times
					// the band (15 px at 100 px).
					totw /= nmb + 1;


					double maxtw = knobArea.Width * 0.5f * scaleNumbersSpace * 1.2f;
					if (totw > maxtw)
					{
						// Shrinks in proportion to the overflow, with an extra 5% margin.
						float newSize = (float)(scaleFont.Size * maxtw / totw) * 0.95f;
						releaseFont();
						scaleFont = new Font(base.Font.FontFamily, newSize, base.Font.Style);
					}
				}

				using (Pen p = new Pen(txtCol, 1 + knRad / 60))
				using (Brush b = new SolidBrush(txtCol))
				{
					// Labels are centred in the outer band: a 100 px square gives 50*(1-0.125) =
					// 43.75 px.
					float lab_rad = knobArea.Width * 0.5f * (1 - scaleNumbersSpace * 0.5f);
					for (int i = 0; i <= nmb; i++)
					{
						decimal pp = Math.Min(dist, i * fontUnit);
						double aa = Math.Min(MaxPosAngle, (MinPosAngle + (double)pp / (double)dist * (MaxPosAngle - MinPosAngle)));
						drawScaleLine(g, knCenter, scRad, 0.085f, aa, p);
						PointF pt = angularPoint(knCenter, aa, lab_rad);

						// Converts the offset back to a value in the range's direction; "0.###"
						// shows at most three decimals.
						pp = pp * revert + minimum;
						g.DrawString(pp.ToString("0.###"), scaleFont, b, pt, scaleStringFormat);
					}
				}
			}

			// draw the knob
			Color knCol = this.KnobColor;
			Color lCol, dCol;
			if (Enabled)
			{
				// Enabled knobs get a strong light-to-dark diagonal gradient, and disabled ones a
				// flatter one.
				lCol = ControlPaint.Light(knCol, 1.5f);
				dCol = Color.FromArgb(knCol.R / 25, knCol.G / 25, knCol.B / 25);
			}
			else
			{
				lCol = ControlPaint.Light(knCol, 0.6f);
				dCol = Color.FromArgb(knCol.R * 2 / 3, knCol.G * 2 / 3, knCol.B * 2 / 3);
			}

			using (Brush b = new LinearGradientBrush(knRect, lCol, dCol, LinearGradientMode.ForwardDiagonal))
				g.FillEllipse(b, knRect);

			// The inner disc is inset by 7.5% of the radius, leaving the gradient as a rim.
			float inRed = knRad * 0.075f;
			knRect.Inflate(-inRed, -inRed);
			using (Brush b = new SolidBrush(knCol))
				g.FillEllipse(b, knRect);


			// draw pointer
			PointF[] ptr = new PointF[3];
			// Pointer triangle: the tip is just inside the rim, and the base is at 45% of that
			// radius, 20 degrees either side.
			double knCircRad = knRad - inRed * 0.95f;
			ptr[0] = angularPoint(knCenter, knobAngle, knCircRad);
			ptr[1] = angularPoint(knCenter, knobAngle + 20, knCircRad * 0.45);
			ptr[2] = angularPoint(knCenter, knobAngle - 20, knCircRad * 0.45);

			// A disabled pointer is blended 40/60 with the knob colour.
			using (Brush b = new SolidBrush(Enabled ? PointerColor : BlendColors(PointerColor, KnobColor, 0.4f)))
				g.FillPolygon(b, ptr);

			// draw cristal-like patch
			if (Enabled)
			{
				// Dividing by 45 makes the gleam turn only slightly with the knob: -240 becomes
				// about -5.3 degrees. It is two opposite 50-degree wedges, brighter when focused.
				double kna = knobAngle / 45d;
				Rectangle er = Rectangle.Round(knRect);
				int opa = (Focused ? 60 : 45);
				using (Brush rb = new LinearGradientBrush(angularPoint(knCenter, kna - 180 - 45, knRad * 0.35),
					knCenter, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(opa, 255, 255, 255)) { WrapMode = WrapMode.TileFlipXY })
				{
					g.FillPie(rb, er, (float)(kna - 180 + 45 - 25), 50);
					g.FillPie(rb, er, (float)(kna + 45 - 25), 50);
				}

				// The pointer is drawn again over the gleam at alpha 235, so it stays visible.
				using (Brush b = new SolidBrush(Color.FromArgb(0xFF * 235 / 255, PointerColor)))
					g.FillPolygon(b, ptr);
			}
		}

		#endregion

		#region event for font and color change
		protected override void OnSystemColorsChanged(EventArgs e)
		{
			// Fallback colours come from SystemColors, so a theme change needs a repaint.
			this.Invalidate();
			base.OnSystemColorsChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			// The cached font derives from Font; a repaint matters only when labels are drawn.
			releaseFont();
			if (showNumbers)
				this.Invalidate();
			base.OnFontChanged(e);
		}

		protected override void OnParentForeColorChanged(EventArgs e)
		{
			// Repaints only if scale or pointer colour falls back to the parent's ForeColor.
			if (_scaleColor.IsEmpty || _pointerColor.IsEmpty)
				this.Invalidate();

			base.OnParentForeColorChanged(e);
		} 
		#endregion

		// rilascio la font (l'eseguo quando deve essere ricalcolata la dimensione -> modifica di contenuto, dimensione, font, ...)
		private void releaseFont()
		{
			// Disposes the cached font and nulls it, so the next OnPaint that shows numbers
			// rebuilds it.
			if (scaleFont != null)
			{
				scaleFont.Dispose();
				scaleFont = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Resolves localized strings from the assembly's resources, for error messages and property
	/// descriptions.
	/// </summary>
	internal static class LocalizationManager
	{
		private static System.Resources.ResourceManager instance;

		/// <summary>
		/// Returns the invariant-culture <see cref="System.Resources.ResourceManager"/> of the class
		/// </summary>
		public static System.Resources.ResourceManager Instance
		{
			get
			{
				// Created on first use and reused afterwards.
				if (instance == null)
					instance = new HMI.Localization.LocalLocalizationResourceManager(
						"HMI.Controls.Localization.Strings",
						typeof(LocalizationManager).Assembly);
				return instance;
			}
		}

		public static string GetString(string name)
		{
			return Instance.GetString(name);
		}
	}

	/// <summary>
	/// A <see cref="DescriptionAttribute"/> that is localizable
	/// </summary>
	internal class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		private string id;

		public LocalizedDescriptionAttribute(string textId)
		{
			id = textId;
		}

		public override string Description
		{
			get
			{
				// Looked up each time the description is read, not when the attribute is
				// constructed.
				return LocalizationManager.GetString(id);
			}
		}
	}
}
