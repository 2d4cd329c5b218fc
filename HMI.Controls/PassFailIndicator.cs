/*
 * Shows a tri-state result: Value null means unknown, true means pass and false means fail. When
 * enabled, the state fills the background with light green, red or light gray. On top of that,
 * IndicatorMode selects text, a user-supplied image or a drawn face. When disabled, only a gray
 * background and the border are drawn. Most setters repaint only when the change affects what is
 * currently shown. A font scaled to the client height is cached in autoSizeFont. It is released
 * whenever size, Font, mode or AutoTextSize change, and the next text paint rebuilds it. Dispose
 * frees that font and the shared StringFormat.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System;

namespace HMI.Controls
{


	[DefaultProperty("Value"), LocalizedDescription("PassFailIndicator.Desc"), 
	ToolboxBitmap(typeof(PassFailIndicator), "PassFail.png")]
	public class PassFailIndicator : Control
	{
		#region State
		/// <summary>
		/// Null is the unknown state; ShouldSerializeValue and ResetValue let the designer persist
		/// Value only when it is non-null and reset it to null.
		/// </summary>
		private bool? value;
		/// <summary>
		/// Cached font sized from the client height, owned and disposed by this control; null until
		/// the next text paint builds it.
		/// </summary>
		private Font autoSizeFont;
		private StringFormat textFormat;
		private string passText = "Pass";
		private string failText = "Fail";
		private string neutralText = "Unknown";
		private bool autoTextSize = true;
		/// <summary>
		/// Caller-supplied images; the control keeps references and does not dispose them.
		/// </summary>
		private Image passImage;
		private Image failImage;
		private Image neutralImage;
		private Mode mode;
		private IndicatorImageSizeMode imageSizeMode;
		#endregion

		#region Public types
		public enum Mode
		{
			Text,
			Image,
			Face,
		};
		public enum IndicatorImageSizeMode
		{
			Normal,
			Zoom,
			Stretch,
		};
		#endregion

		public PassFailIndicator()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			// Opaque is set because OnPaint clears the whole client area itself. ResizeRedraw is
			// why OnSizeChanged needs no Invalidate.
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.UserPaint, true);

			textFormat = new StringFormat();
			textFormat.Alignment = StringAlignment.Center;
			textFormat.LineAlignment = StringAlignment.Center;
			// Text stays on one line, centered both ways in the client rectangle.
			textFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
			textFormat.Trimming = StringTrimming.None;
		}

		protected override Size DefaultSize
		{
			get
			{
				// At this height the automatic font is 60 * 0.35 = 21 before the DPI division.
				return new Size(180, 60);
			}
		}

		/// <summary>
		/// Does nothing when no font is cached, so it can be called repeatedly.
		/// </summary>
		private void releaseFont()
		{
			if (autoSizeFont != null)
			{
				autoSizeFont.Dispose();
				autoSizeFont = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (textFormat != null)
				{
					textFormat.Dispose();
					textFormat = null;
				}
				releaseFont();
			}
			base.Dispose(disposing);
		}

		#region Properties
		[Browsable(true), HMIBrowsable(true)]
		[HMIPortProperty(HMIPortDirection.Input), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Category("Data"), LocalizedDescription("PassFailIndicator.ValueDesc")]
		public bool? Value
		{
			get
			{
				return value;
			}
			set
			{
				// The nullable comparison treats null and false as different, so switching between
				// unknown and fail also repaints.
				if ( this.value != value )
				{
					this.value = value;
					Invalidate();
				}
			}
		}

		private bool ShouldSerializeValue()
		{
			return value != null;
		}

		private void ResetValue()
		{
			Value = null;
		}

		[Browsable(true), HMIBrowsable(true)]
		[HMIPortProperty(HMIPortDirection.Input)]
		public bool Enabled
		{
			get
			{
				// Forwards unchanged to Control.Enabled; OnEnabledChanged repaints on every
				// change.
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		#region Hidden properties
		/// <summary>
		/// OnPaint chooses its own colors and ignores BackColor, ForeColor, Text and
		/// BackgroundImage, so these are hidden from designers and serialization.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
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
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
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
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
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
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false), HMIBrowsable(false)]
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

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue("Pass"), LocalizedDescription("PassFailIndicator.PassTextDesc")]
		public string PassText
		{
			get
			{
				return passText;
			}
			set
			{
				if ( passText != value )
				{
					passText = value;
					// Repaints only if the pass text is currently on screen; other changes are
					// picked up on the next paint.
					if (this.value == true && mode == Mode.Text)
						Invalidate();
				}
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue("Fail"), LocalizedDescription("PassFailIndicator.FailTextDesc")]
		public string FailText
		{
			get
			{
				return failText;
			}
			set
			{
				if ( failText != value )
				{
					failText = value;
					if (this.value == false && mode == Mode.Text)
						Invalidate();
				}
			}
		}


		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue("Unknown"), LocalizedDescription("PassFailIndicator.NeutralTextDesc")]
		public string NeutralText
		{
			get
			{
				return neutralText;
			}
			set
			{
				if ( neutralText != value )
				{
					neutralText = value;
					if (this.value == null && mode == Mode.Text)
						Invalidate();
				}
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue(null), LocalizedDescription("PassFailIndicator.PassImageDesc")]
		public Image PassImage
		{
			get
			{
				return passImage;
			}
			set
			{
				// Unlike the text properties there is no equality check, so reassigning the image
				// currently shown always repaints.
				passImage = value;
				if (this.value == true && mode == Mode.Image)
					Invalidate();
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue(null), LocalizedDescription("PassFailIndicator.FailImageDesc")]
		public Image FailImage
		{
			get
			{
				return failImage;
			}
			set
			{
				failImage = value;
				if (this.value == false && mode == Mode.Image)
					Invalidate();
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue(null), LocalizedDescription("PassFailIndicator.NeutralImageDesc")]
		public Image NeutralImage
		{
			get
			{
				return neutralImage;
			}
			set
			{
				neutralImage = value;
				if (this.value == null && mode == Mode.Image)
					Invalidate();
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue(IndicatorImageSizeMode.Normal), LocalizedDescription("PassFailIndicator.ImageSizeModeDesc")]
		public IndicatorImageSizeMode ImageSizeMode
		{
			get
			{
				return imageSizeMode;
			}
			set
			{
				if ( imageSizeMode != value )
				{
					imageSizeMode = value;
					// Size mode only affects drawing in Image mode.
					if (mode == Mode.Image)
						Invalidate();
				}
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue(Mode.Text), LocalizedDescription("PassFailIndicator.IndicatorModeDesc")]
		public Mode IndicatorMode
		{
			get
			{
				return mode;
			}
			set
			{
				if ( mode != value )
				{
					mode = value;
					// Repaints unconditionally and drops the cached font, which the next paint
					// rebuilds if the new mode is Text.
					releaseFont();
					Invalidate();
				}
			}
		}

		[Browsable(true), HMIBrowsable(true)]
		[Category("Appearance"), DefaultValue(true), LocalizedDescription("PassFailIndicator.AutoTextSizeDesc")]
		public bool AutoTextSize
		{
			get
			{
				return autoTextSize;
			}
			set
			{
				if ( autoTextSize != value )
				{
					autoTextSize = value;
					releaseFont();
					Invalidate();
				}
			}
		}
		#endregion

		#region Overrides
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Releases the font after the base handler so the next paint sizes text to the new
			// height; ResizeRedraw triggers that paint.
			releaseFont();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// The cached font copies Font's family and style, so it must be rebuilt.
			releaseFont();
			Invalidate();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Pass and fail colors appear only when enabled and a result exists; a disabled
			// control or an unknown result gives light gray.
			if (Enabled && value != null)
				e.Graphics.Clear(value == true ? Color.LightGreen : Color.Red);
			else
				e.Graphics.Clear(Color.LightGray);

			// A disabled control shows no text, image or face, only the background and border.
			if (Enabled)
			{
				if (mode == Mode.Face)
					drawFace(e.Graphics);
				else if (mode == Mode.Image)
					drawImage(e.Graphics);
				else
					drawText(e.Graphics);
			}

				// Draw the border.
			e.Graphics.DrawRectangle(Pens.Black, new Rectangle(0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1));
		}

		private void drawText(Graphics g)
		{
			Font font;
			if (autoTextSize)
			{
				// Size is 35% of the client height divided by DpiHelper.RelativeDPI; the font is
				// built once and reused until released.
				if (autoSizeFont == null)
					autoSizeFont = new Font(this.Font.FontFamily, ClientRectangle.Height * 0.35f / DpiHelper.RelativeDPI, this.Font.Style);
				font = autoSizeFont;
			}
			else
				font = this.Font;

			// Unknown text is drawn in dark gray; pass and fail text are drawn in black.
			if (value == true)
				g.DrawString(passText, font, Brushes.Black, ClientRectangle, textFormat);
			else if (value == false)
				g.DrawString(failText, font, Brushes.Black, ClientRectangle, textFormat);
			else
				g.DrawString(neutralText, font, Brushes.DarkGray, ClientRectangle, textFormat);
		}

		private void drawImage(Graphics g)
		{
			Image image = value == null ? neutralImage : (value == true ? passImage : failImage);
			// A missing image for the current state leaves just the background and border.
			if (image == null)
				return;

			Rectangle available = ClientRectangle;
			// Shrinks the area by one pixel on each side to keep the image off the border, e.g.
			// 180x60 becomes 178x58.
			available.Inflate(-1, -1);

			switch (imageSizeMode)
			{
				case IndicatorImageSizeMode.Zoom:
				{
					// Zoom uses the smaller scale factor so the whole image fits. For example, a
					// 200x116 image in 178x58 uses 0.5, which gives 100x58 drawn at x 39, y 0.
					double zoom = Math.Min(available.Width / (double)image.Width, available.Height / (double)image.Height);
					int w = (int)(image.Width * zoom);
					int h = (int)(image.Height * zoom);
					int x = (available.Width-w) / 2;
					int y = (available.Height-h) / 2;
					g.DrawImage(image, x, y, w, h);
					break;
				}
				case IndicatorImageSizeMode.Stretch:
					g.DrawImage(image, available);
					break;
				case IndicatorImageSizeMode.Normal:
				default:
					// Normal draws the image at its own size at (1,1), and the control's bounds
					// clip anything larger.
					g.DrawImageUnscaled(image, 1, 1);
					break;
			}
		}


		private void drawFace(Graphics g)
		{
			// The face is a circle at 90% of the smaller client dimension and is skipped below 8
			// pixels. For 180x60 that is 54, placed at left 63 and top 3.
			float size = Math.Min(ClientRectangle.Width, ClientRectangle.Height) * 0.9f;
			if (size < 8)
				return;

			float h = size;

			float left = ClientRectangle.Left + (ClientRectangle.Width - size) / 2;
			float top = ClientRectangle.Top + (ClientRectangle.Height - h) / 2;

			g.CompositingQuality = CompositingQuality.HighQuality;
			g.SmoothingMode = SmoothingMode.HighQuality;

			// The outline width scales with the face, e.g. 54 / 45 = 1.2.
			using (Pen pen = new Pen(Color.Black, (size/45)))
			{
				g.DrawEllipse(pen, left, top, size, h);
			}

			float eyew = size * 0.16f;
			float eyeh = h * 0.19f;
			// The eyes are 16% by 19% of the face, inset 22% from the left and right edges and 25%
			// from the top.
			g.FillEllipse(Brushes.Black, left + size*0.22f, top + h*0.25f, eyew, eyeh);
			g.FillEllipse(Brushes.Black, (left+size*0.78f) - eyew, top + h*0.25f, eyew, eyeh);
			
			using (Pen pen = new Pen(Color.Black, (h/20)))
			{
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;

				if (value == null)
				{
					float lineLeft = left + size*0.18f;
					float lineRight = left + size*0.82f;
					float lineTop = top + h*0.7f;
					g.DrawLine(pen, lineLeft, lineTop, lineRight, lineTop);
					return;
				}
				// For pass, the mouth ends are raised by offset and the control points lowered by
				// offset2, so the curve dips into a smile. For fail, both offsets are negated and
				// scaled by 0.8 and the mouth moves up to 55% height, which flips the curve into a
				// frown.
				float offset = h * 0.18f;
				float offset2 = h * 0.05f;
				float mouthLeft, mouthRight, mouthTop;
				if (value == true)
				{
					mouthLeft = left + size*0.15f;
					mouthRight = left + size*0.85f;
					mouthTop = top + h*0.8f;
				}
				else
				{
					mouthLeft = left + size*0.25f;
					mouthRight = left + size*0.75f;
					mouthTop = top + h*0.55f;
					offset *= -0.8f;
					offset2 *= -0.8f;
				}

				float mw = mouthRight - mouthLeft;
				g.DrawBezier(pen, mouthLeft, mouthTop-offset, mouthLeft+mw*0.3f, mouthTop+offset2, mouthRight-mw*0.3f, mouthTop+offset2, mouthRight, mouthTop-offset);
			}
		}
		#endregion
	}
}
