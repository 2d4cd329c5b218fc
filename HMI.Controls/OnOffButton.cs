/*
 * Shows a two-state switch drawn from two bitmap resources. A click in the lower half of the
 * control sets Value to true and a click in the upper half sets it to false. The Value setter
 * repaints and raises ValueChanged only when the state actually changes. While the control is
 * disabled, OnPaint builds greyed copies of the artwork on first use and caches them. Those copies
 * are discarded when BackColor or the system colors change, and on dispose. The state is also
 * exposed as "On"/"Off" text and as a plain bool through the two source interfaces.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using HMI.Controls.Properties;

namespace HMI.Controls
{
	///////////////////////////////////////////////////////////////////////////
	// Class:	OnOffButton
	///////////////////////////////////////////////////////////////////////////
	/// <summary>Selectable push button.</summary>

	[
	LocalizedDescription("OnOffButton.Desc"),
	ToolboxBitmap(typeof(OnOffButton), "OnOff.png"),
	DefaultEvent("ValueChanged"),
	DefaultProperty("Value"),
	]
	public class OnOffButton : Control, IValueSourceControl, IBooleanSourceControl
	{
		#region Resource images
		/// <summary>
		/// Enabled-state artwork, assigned once in the constructor; the On image's size also sets
		/// the default and initial control size.
		/// </summary>
		private readonly Image OnImage;
		private readonly Image OffImage;
		#endregion

		#region State
		/// <summary>
		/// Lazily built greyed copies; null means not built yet or dropped after a color change,
		/// and the next disabled paint rebuilds it.
		/// </summary>
		private Image				OnDisabledImage;
		private Image				OffDisabledImage;
		private bool				value;
		#endregion

		#region Events
	    [Browsable(true), HMIBrowsable(true), Category("Property Changed")]
	    public event EventHandler ValueChanged;
		#endregion

		///////////////////////////////////////////////////////////////////////
		// Member:		OnOffButton constructor
		///////////////////////////////////////////////////////////////////////
		/// <summary>Initializes a new instance of the OnOffButton
		/// class.</summary>

		public OnOffButton()
		{
			value = false;

			// Non-opaque painting with transparent back color support lets the parent show through
			// transparent pixels of the artwork.
			SetStyle(ControlStyles.Opaque, false);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			OnImage = Resources.ButtonOn;
			OffImage = Resources.ButtonOff;
			// Bounds are half and one and a half times the rescaled size, with integer division,
			// e.g. 40x80 gives a 20x40 minimum and a 60x120 maximum.
			Size = DpiHelper.Rescale(OnImage.Size);
			MinimumSize = new Size(Size.Width/2, Size.Height/2);
			MaximumSize = new Size((Size.Width*3)/2, (Size.Height*3)/2);
		}

		protected override Size DefaultSize
		{
			get
			{
				// The base Control constructor reads DefaultSize before this constructor assigns
				// OnImage, so the field can still be null here.
				if (OnImage != null)
					return OnImage.Size;
				else
					return base.DefaultSize;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				ClearExtraImages();

			base.Dispose(disposing);
		}

		///////////////////////////////////////////////////////////////////////
		// Member:		Value
		///////////////////////////////////////////////////////////////////////
		/// <summary>Gets or sets the control value.</summary>

		[HMIBrowsable(true)]
		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
		[HMIStatePort]
		[Category("Data")]
		[DefaultValue(false)]
		[Browsable(true)]
		[LocalizedDescription("OnOffButton.ValueDesc")]
		public bool Value
		{
			get
			{
				return value;
			}
			set
			{
				// Assigning the current value neither repaints nor raises ValueChanged.
				if ( this.value != value )
				{	// Value changed.
					this.value = value;
					Invalidate();
					OnValueChanged();
				}
			}
		}


		///////////////////////////////////////////////////////////////////////
		// Member:		Enabled
		///////////////////////////////////////////////////////////////////////
		/// <summary>Gets or sets the control enabled state.</summary>

		[HMIBrowsable(true)]
		[HMIPortProperty(HMIPortDirection.Input)]
		public bool Enabled
		{
			// Get and set forward unchanged to Control.Enabled, which OnPaint and OnMouseClick
			// read.
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		///////////////////////////////////////////////////////////////////////
		// Member:		OnValueChanged
		///////////////////////////////////////////////////////////////////////
		/// <summary>Process the ValueChanged event.</summary>

		protected virtual void OnValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}

		///////////////////////////////////////////////////////////////////////
		// Method:		OnMouseClick
		///////////////////////////////////////////////////////////////////////
		/// <summary>Called when a mouse click is received.</summary>

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (Enabled)
			{
				// Sets the state from the click position rather than toggling it: with Height 80,
				// Y from 41 to 79 gives true and Y from 0 to 40 gives false.
				Value = (e.Y > ClientRectangle.Height/2);
			}

			// Runs after Value is updated, so MouseClick handlers see the new state.
			base.OnMouseClick(e);
		}

		///////////////////////////////////////////////////////////////////////
		// Method:		OnPaint
		///////////////////////////////////////////////////////////////////////
		/// <summary>Called to draw the control.</summary>

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			e.Graphics.CompositingQuality = CompositingQuality.AssumeLinear;
			// The artwork is stretched to the client area, which can range from half to one and a
			// half times its rescaled size.
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;

			Image image;
			if (value)
			{
				if (Enabled)
					image = OnImage;
				else
				{
					if (OnDisabledImage == null)
						OnDisabledImage = CreateDisabledImage(OnImage);
					image = OnDisabledImage;
				}
			}
			else
			{
				if (Enabled)
					image = OffImage;
				else
				{
					if (OffDisabledImage == null)
						OffDisabledImage = CreateDisabledImage(OffImage);
					image = OffDisabledImage;
				}
			}

			e.Graphics.DrawImage(image, ClientRectangle);
		}

		#region Support methods
		private Image CreateDisabledImage(Image image)
		{
			// Copies the image at its own size, then draws the disabled rendering over the copy.
			// The result depends on BackColor, which is why color changes clear the cache.
			Bitmap disabledImage = new Bitmap(image);

			using (Graphics graphics = Graphics.FromImage(disabledImage))
			{
				ControlPaint.DrawImageDisabled(graphics, image, 0, 0, BackColor);
			}
			return disabledImage;
		}

		/// <summary>
		/// Disposes and forgets both cached greyed images; the enabled artwork is left alone.
		/// </summary>
		private void ClearExtraImages()
		{
			if (OnDisabledImage != null)
				OnDisabledImage.Dispose();
			OnDisabledImage = null;

			if (OffDisabledImage != null)
				OffDisabledImage.Dispose();
			OffDisabledImage = null;
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			ClearExtraImages();
			base.OnBackColorChanged(e);
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			ClearExtraImages();
			base.OnSystemColorsChanged(e);
		}
		#endregion

		#region Implementation of IValueSourceControl
		string IValueSourceControl.GetValue()
		{
			// Text form of the state: "On" when true, "Off" when false.
			return value ? "On" : "Off";
		}
		#endregion

		#region Implementation of IBooleanSourceControl
		bool IBooleanSourceControl.GetValue()
		{
			return value;
		}
		#endregion

		#region Hidden properties
		/// <summary>
		/// OnPaint draws only images, so the text-related properties are hidden from designers and
		/// serialization.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
		public override Font Font
		{
			get { return base.Font; }
			set { base.Font = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
		public override String Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}
		#endregion
	}
}
