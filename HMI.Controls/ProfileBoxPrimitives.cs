/*
 * Defines the drawable items of a profile chart: a sampled profile curve, a 2D point cross, a
 * circle, an arrowed segment, a vertical domain marker, a shaded domain range, a horizontal value
 * line, and a generic array that holds many items of one kind. Each item keeps its own data and
 * reports its horizontal extent through DomainBegin and DomainEnd. Draw maps that data to pixels
 * with the same formula everywhere: x = chartRect.X + (d - domainStart) * domainScale and y =
 * chartRect.Bottom - 1 - (v - vOffset) * vScale. The profile item caches a reduced min/max copy of
 * its samples and rebuilds it only when the draw scale or vertical transform changes. The array
 * caches the union of its items' extents, which Update recomputes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace HMI.Controls
{
	/// <summary>
	/// Holds profile samples placed at profileOffset + i * profileScale; NaN samples are gaps and
	/// break the drawn line.
	/// </summary>
	class ProfileBoxProfilePrimitive : IProfileBoxPrimitive, ICustomPenCreator
	{
		float[] profileData = null;
		double profileOffset = 0.0;
		double profileScale = 1.0;

		public bool IsEmpty
		{
			get { return profileData == null || profileData.Length == 0; }
		}

		public double DomainBegin
		{
			get { return profileOffset; }
		}

		/// <summary>
		/// The last sample's domain position; for example 101 samples with offset 2 and scale 0.5
		/// give 2 + 100 * 0.5 = 52.
		/// </summary>
		public double DomainEnd
		{
			get
			{
				if (profileData == null || profileData.Length < 2)
					return profileOffset;
				return profileOffset + (profileData.Length - 1) * profileScale;
			}
		}

		public void Reset()
		{
			if (IsEmpty)
				return;
			profileOffset = 0.0;
			profileScale = 1.0;
			profileData = null;
			scaledProfile = null;
			scaledProfileValid = false;
		}

		/// <summary>
		/// A NaN or infinite value, or a scale below 1e-8, falls back to offset 0 and scale 1, so
		/// that the later division by profileScale in Draw and Probe stays finite.
		/// </summary>
		void SetProfileTransform(double offset, double scale)
		{
			if (double.IsNaN(offset) || double.IsInfinity(offset) ||
				double.IsNaN(scale) || double.IsInfinity(scale) ||
				scale < 1e-8)
			{
				profileOffset = 0.0;
				profileScale = 1.0;
				return;
			}
			profileOffset = offset;
			profileScale = scale;
		}

		public void SetData(float[] data, double offset, double scale)
		{
			// Fewer than two samples cannot form a line, so such input clears the profile instead
			// of being stored.
			if (data == null || data.Length < 2)
			{
				Reset();
				return;
			}
			SetProfileTransform(offset, scale);
			// The buffer is reused when the length matches; either way the cached scaled profile
			// is marked stale.
			if (profileData == null || profileData.Length != data.Length)
				profileData = new float[data.Length];
			Array.Copy(data, profileData, data.Length);
			scaledProfileValid = false;
		}

		public void SetData(IntPtr data, int size, double offset, double scale)
		{
			if (data == IntPtr.Zero || size < 2)
			{
				Reset();
				return;
			}
			SetProfileTransform(offset, scale);
			if (profileData == null || profileData.Length != size)
				profileData = new float[size];
			// Copies size floats from unmanaged memory, so the pointer must reference at least
			// that many readable values.
			System.Runtime.InteropServices.Marshal.Copy(data, profileData, 0, size);
			scaledProfileValid = false;
		}

		public Pen CreatePen(Color color, float width)
		{
			return new Pen(color, width) { EndCap = LineCap.Round };
		}


		/// <summary>
		/// One pixel column of the reduced profile, holding the lowest and highest vertical pixel
		/// offsets of the samples that fall in that column; Max &lt; Min marks a column with no
		/// valid sample.
		/// </summary>
		struct ScaledPoint
		{
			public short Min, Max;

			public ScaledPoint(int min, int max)
			{
				Min = (short)min;
				Max = (short)max;
			}

			public bool IsEmpty
			{
				get { return Max < Min; }
			}
		}

		ScaledPoint[] scaledProfile = null;
		bool scaledProfileValid = false;
		double scaledProfileScale;
		double scaledProfileVOffset;
		double scaledProfileVScale;

		/// <summary>
		/// Buckets the samples into columns, where scale is pixels per sample and is below 1 here.
		/// With 101 samples and scale 0.25 there are ceil(100 * 0.25) = 25 columns. Sample 4 is
		/// merged into column 0 before nip becomes 1, and it also seeds column 1. Each boundary
		/// sample therefore belongs to both neighbouring columns, which keeps adjacent columns
		/// joined.
		/// </summary>
		void CreateScaledProfile(double scale, double vOffset, double vScale)
		{
			int newCount = (int)Math.Ceiling((profileData.Length - 1) * scale);
			if (scaledProfile == null || scaledProfile.Length != newCount)
				scaledProfile = new ScaledPoint[newCount];

			int ip = 0;
			// These start values are the empty sentinel (Max < Min); the first valid sample
			// replaces both.
			short min = 32767, max = -32768;
			for (int i = 0; i < profileData.Length; i++)
			{
				// int.MinValue marks a NaN sample, so the next column starts empty rather than
				// seeded.
				int v = int.MinValue;
				double val = profileData[i];
				if (!double.IsNaN(val))
				{
					val = (val - vOffset) * vScale;
					if (val < -32768.0)
						v = -32768;
					else if (val > 32767.0)
						v = 32767;
					else
						v = (int)val;
					if (max < min)
						min = max = (short)v;
					else if (v < min)
						min = (short)v;
					else if (v > max)
						max = (short)v;
				}
				int nip = (int)(i * scale);
				while(nip > ip)
				{
					scaledProfile[ip++] = new ScaledPoint(min, max);
					if (v > int.MinValue)
						min = max = (short)v;
					else
					{
						min = 32767;
						max = -32768;
					}
				}
			}
			// Fills the trailing columns that the last nip never reached with the final
			// accumulated range.
			while (ip < newCount)
				scaledProfile[ip++] = new ScaledPoint(min, max);
			scaledProfileValid = true;
			scaledProfileScale = scale;
			scaledProfileVOffset = vOffset;
			scaledProfileVScale = vScale;
		}

		/// <summary>
		/// chartShift is the number of leading columns that are scrolled out to the left; the
		/// columns from chartShift up to the chart width are drawn at xp + ip.
		/// </summary>
		void DrawScaledProfile(Graphics g, Pen pen, Rectangle chartRect, int chartShift)
		{
			int xp = chartRect.X - chartShift;
			int y = chartRect.Bottom - 1;
			int ipEnd = Math.Min(chartRect.Width + chartShift, scaledProfile.Length);
			if (chartShift >= ipEnd || ipEnd <= 0)
				return;

			// With antialiasing, each column becomes one line. When the previous column lies
			// wholly below or wholly above the current one, the line is slanted across the pixel
			// so that steps join smoothly; otherwise it is a vertical stroke.
			if (g.SmoothingMode == SmoothingMode.AntiAlias)
			{
				ScaledPoint prevp = scaledProfile[Math.Max(0, chartShift - 1)];
				for (int ip = Math.Max(0, chartShift); ip < ipEnd; ip++)
				{
					ScaledPoint p = scaledProfile[ip];
					if (!p.IsEmpty)
					{
						if (!prevp.IsEmpty && prevp.Max <= p.Min)
							g.DrawLine(pen,
								xp + ip + 0.5f, y - p.Max, xp + ip - 0.5f, y - p.Min + 0.5f);
						else if (!prevp.IsEmpty && prevp.Min >= p.Max)
							g.DrawLine(pen,
								xp + ip - 0.5f, y - p.Max, xp + ip + 0.5f, y - p.Min + 0.5f);
						else
							g.DrawLine(pen,
								xp + ip + 0.5f, y - p.Max, xp + ip + 0.5f, y - p.Min + 0.5f);
						
					}
					prevp = p;
				}
			}
			else
			{
				// Without antialiasing, each column is filled as a rectangle at least 2 pixels
				// wide and 2 pixels high, so flat runs stay visible.
				using (SolidBrush brush = new SolidBrush(pen.Color))
				{
					for (int ip = Math.Max(0, chartShift); ip < ipEnd; ip++)
					{
						if (!scaledProfile[ip].IsEmpty)
							g.FillRectangle(brush,
								xp + ip, y - scaledProfile[ip].Max, 2,
								Math.Max(2, scaledProfile[ip].Max - scaledProfile[ip].Min + 1));
					}
				}
			}
		}

		// Calls either DrawRawProfile() or DrawScaledProfile() depending on the scale.
		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			// Domain transformation since profileOffset and profileScale cannot be
			// combined into domainStart and domainScale (shift would take fractional
			// values):
			double dShift = (domainStart - profileOffset) / profileScale;
			// dScale is pixels per sample. With profileScale 0.5 and domainScale 4, dScale is 2
			// and the raw samples are drawn; with domainScale 1, dScale is 0.5 and the reduced
			// profile is used.
			double dScale = domainScale * profileScale;
			if (dScale >= 1.0 || (g.SmoothingMode == SmoothingMode.AntiAlias && dScale > 0.50))
				DrawRawProfile(g, pen, chartRect, dShift, dScale, vOffset, vScale);
			else
			{
				// The cache is rebuilt when it is missing or stale, or when the scale or vertical
				// transform moved by more than 1e-6 since it was built.
				if (!scaledProfileValid || scaledProfile == null ||
					Math.Abs(dScale - scaledProfileScale) > 1e-6 || 
					Math.Abs(vOffset - scaledProfileVOffset) > 1e-6 ||
					Math.Abs(vScale - scaledProfileVScale) > 1e-6)
				{
					CreateScaledProfile(dScale, vOffset, vScale);
				}
				// Converts the sample-unit shift into whole pixel columns of the reduced profile.
				DrawScaledProfile(g, pen, chartRect, (int)(Math.Floor(dShift * dScale)));
			}
		}

		/// <summary>
		/// Draws a polyline through every valid sample starting at the first sample at or left of
		/// the view. Each point is clamped to the 16-bit range before it is turned into a pixel
		/// row.
		/// </summary>
		void DrawRawProfile(Graphics g, Pen pen, Rectangle chartRect, double shift, double scale, double vOffset, double vScale)
		{
			int xp = chartRect.X;
			int y = chartRect.Bottom - 1;

			// Find profile index from which on to draw profile
			int ip = Math.Max(0, (int)Math.Floor(shift));

			// Draw profile:
			int xl = 0;
			int yl = int.MinValue;
			for (int i = ip; i < profileData.Length; i++)
			{
				int x = xp + (int)((i - shift) * scale + 0.5);		// adjust by 0.5 to get correct rounding because of (int) cast

				double val = profileData[i];
				if (!double.IsNaN(val))
				{
					val = (val - vOffset) * vScale;
					int y2;
					if (val < -32768.0)
						y2 = -32768;
					else if (val > 32767.0)
						y2 = 32767;
					else
						y2 = (int)val;
					y2 = y - y2;

					// A sample with a valid predecessor is joined to it. An isolated sample with a
					// NaN after it gets a short 2-pixel horizontal tick so it stays visible; the
					// first drawn sample is excluded from this.
					if (yl > int.MinValue)
						g.DrawLine(pen, xl, yl, x, y2);
					else if(i > ip && i+1 < profileData.Length && float.IsNaN(profileData[i+1]))
						g.DrawLine(pen, x-1, y2, x+1, y2);
					yl = y2;
				}
				else
					yl = int.MinValue;
				// The segment that crosses the right edge has already been drawn, so the loop can
				// stop here.
				if (x >= chartRect.Right)		// optimization - don't draw over x pixel if more than one value falls within one pixel
					break;
				xl = x;
			}
		}

		/// <summary>
		/// Reports the value range under a pixel at domain position pos, where scale is pixels per
		/// domain unit. It returns false when the profile is empty or pos lies outside the samples.
		/// </summary>
		public bool Probe(double pos, double scale,
			ref double minValue, ref double maxValue, ref double domainBegin, ref double domainEnd)
		{
			if (IsEmpty)
				return false;
			// Domain transformation since profileOffset and profileScale cannot be
			// combined into domainStart and domainScale (shift would take fractional
			// values):
			pos = (pos - profileOffset) / profileScale;
			scale *= profileScale;

			// Probe only single profile data point if scale is sufficient:
			if (scale >= 1.0)
			{
				// At one or more pixels per sample, the sample nearest to pos is reported, and its
				// own domain position is both begin and end.
				if (pos <= -1.0 || pos >= profileData.Length)
					return false;
				int ip = Math.Max(0, Math.Min(profileData.Length - 1, (int)Math.Round(pos)));
				domainBegin = domainEnd = ip * profileScale + profileOffset;
				minValue = maxValue = profileData[ip];
				return true;
			}

			// Otherwise the samples within one pixel are taken. For example scale 0.25 and pos
			// 10.3 give eip 10 and ebp floor(14.3) = 14, which covers samples 10 to 13.
			int eip = Math.Max(0, (int)Math.Floor(pos));
			int ebp = Math.Min(profileData.Length, (int)Math.Floor(pos + 1 / scale));
			if (eip >= ebp)
				return false;
			float dv = float.MaxValue;
			float uv = float.MinValue;
			for (int i = eip; i < ebp; i++)
			{
				float v = profileData[i];
				if (float.IsNaN(v))
					continue;
				if (uv < dv) 
					uv = dv = v;
				else if (v > uv)
					uv = v;
				else if (v < dv)
					dv = v;
			}
			// When every sample in the span is NaN, the result is NaN for both bounds, yet true is
			// still returned together with the span's domain.
			if (uv < dv)
				minValue = maxValue = double.NaN;
			else
			{
				minValue = dv;
				maxValue = uv;
			}
			domainBegin = eip * profileScale + profileOffset;
			domainEnd = ebp * profileScale + profileOffset;
			return true;
		}
	}

	/// <summary>
	/// Draws a cross at a 2D point; its domain extent is the single x value.
	/// </summary>
	class ProfileBoxPoint2DPrimitive : IProfileBoxPrimitive, IPoint2DDataHandler
	{
		const int CrossSize = 4;
		float x, y;
		bool valid = false;

		public bool IsEmpty
		{
			get { return !valid; }
		}

		public void SetData(float x, float y)
		{
			if (float.IsNaN(x) || float.IsInfinity(x) ||
				float.IsNaN(y) || float.IsInfinity(y))
			{
				valid = false;
				return;
			}
			this.x = x;
			this.y = y;
			valid = true;
		}

		public double DomainBegin
		{
			get { return x; }
		}

		public double DomainEnd
		{
			get { return x; }
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			if (!valid)
				return;
			// The arm length is 4 pixels scaled by RelativeDPI. The test below treats the cross as
			// visible if any arm can reach into the chart.
			float cs = DpiHelper.RelativeDPI * CrossSize;
			float px = (float)(chartRect.X + (x - domainStart) * domainScale);
			float py = (float)(chartRect.Bottom - 1 - (y - vOffset) * vScale);
			if (px + cs >= chartRect.X && px - cs < chartRect.Right &&
				py + cs >= chartRect.Top && py - cs < chartRect.Bottom)
			{
				g.DrawLine(pen, px - cs, py, px + cs, py);
				g.DrawLine(pen, px, py - cs, px, py + cs);
			}
		}
	}

	/// <summary>
	/// Draws a circle of radius r around (x, y). The radius is scaled separately along each axis,
	/// so unequal scales give an ellipse.
	/// </summary>
	class ProfileBoxCircle2DPrimitive : IProfileBoxPrimitive, ICircle2DDataHandler
	{
		float x, y, r;
		bool valid = false;

		public bool IsEmpty
		{
			get { return !valid; }
		}

		public void SetData(float x, float y, float r)
		{
			// A radius that is zero, negative or above 1e9 marks the circle invalid.
			if (float.IsNaN(x) || float.IsInfinity(x) ||
				float.IsNaN(y) || float.IsInfinity(y) ||
				float.IsNaN(r) || r <= 0.0f || r > 1e9f)
			{
				valid = false;
				return;
			}
			this.x = x;
			this.y = y;
			this.r = r;
			valid = true;
		}

		public double DomainBegin
		{
			get { return x - r; }
		}

		public double DomainEnd
		{
			get { return x + r; }
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			if (!valid)
				return;
			// Calculate coords as double to check for overflow:
			double cx = chartRect.X + (x - domainStart) * domainScale;
			double cy = chartRect.Bottom - 1 - (y - vOffset) * vScale;
			double cry = r * vScale;
			double crx = r * domainScale;
			if (Math.Abs(cx) > int.MaxValue || Math.Abs(cy) > int.MaxValue ||
				Math.Abs(cry) > int.MaxValue || Math.Abs(crx) > int.MaxValue)
			{
				// Overflow, do not draw anything. It's rat nest case anyway...
				return;
			}
			// Circle intersection test:
			RectangleF rect = new RectangleF((float)(cx - crx), (float)(cy - cry),
				(float)(crx * 2.0), (float)(cry * 2.0));
			// The ellipse is drawn only when its box touches the chart and its position and size
			// stay inside the 16-bit range.
			if (rect.IntersectsWith(chartRect) &&
				rect.X > short.MinValue && rect.Y > short.MinValue &&
				rect.Width < short.MaxValue && rect.Height < short.MaxValue)
			{
				// GDI has a nasty 16bit overflow problem, so too large ellipses are skipped:
				g.DrawEllipse(pen, rect);
			}
		}
	}

	/// <summary>
	/// Draws a segment from (x1, y1) to (x2, y2) with an arrow cap at the second point.
	/// </summary>
	class ProfileBoxSegment2DPrimitive : IProfileBoxPrimitive, ICustomPenCreator, ISegment2DDataHandler
	{
		float x1, y1;
		float x2, y2;
		bool valid = false;

		public bool IsEmpty
		{
			get { return !valid; }
		}

		public void SetData(float x1, float y1, float x2, float y2)
		{
			if (float.IsNaN(x1) || float.IsInfinity(x1) || float.IsNaN(y1) || float.IsInfinity(y1) ||
				float.IsNaN(x2) || float.IsInfinity(x2) || float.IsNaN(y2) || float.IsInfinity(y2))
			{
				valid = false;
				return;
			}
			this.x1 = x1;
			this.y1 = y1;
			this.x2 = x2;
			this.y2 = y2;
			valid = true;
		}

		public Pen CreatePen(Color color, float width)
		{
			// The arrow head size grows with the pen width and the DPI factor.
			float csize = 1.8f * width * DpiHelper.RelativeDPI;
			using (AdjustableArrowCap arrowCap = new AdjustableArrowCap(csize, csize))
				return new Pen(color, width) { EndCap = LineCap.Custom, CustomEndCap = arrowCap };
		}

		public double DomainBegin
		{
			get { return Math.Min(x1, x2); }
		}

		public double DomainEnd
		{
			get { return Math.Max(x1, x2); }
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			if (!valid)
				return;
			float cx1 = (float)(chartRect.X + (x1 - domainStart) * domainScale);
			float cy1 = (float)(chartRect.Bottom - 1 - (y1 - vOffset) * vScale);
			float cx2 = (float)(chartRect.X + (x2 - domainStart) * domainScale);
			float cy2 = (float)(chartRect.Bottom - 1 - (y2 - vOffset) * vScale);

			// Line intersection test:
			RectangleF rect = new RectangleF(Math.Min(cx1, cx2), Math.Min(cy1, cy2),
				Math.Abs(cx2 - cx1), Math.Abs(cy2 - cy1));
			// A segment shorter than about 0.01 pixel in both directions is skipped.
			if (rect.Width < 0.01f && rect.Height < 0.01f)
				return;

			// 2px margin:
			rect.Inflate(2.0f, 2.0f);	
			// The visibility test uses a box 2 pixels larger on every side, so a line running
			// along a chart edge is still drawn.
			if (rect.IntersectsWith(chartRect))
			{
				// GDI has a nasty 16bit range overflow problem, so clipping has to
				// be done manualy:
				if (rect.Height > 16383.0f)
				{
					if (Math.Abs(cy1) > 16383.0f)
					{
						// Moves the first endpoint along the line to y = ±16383. For example, from
						// (0, 0) to (100, 20000), the endpoint becomes (0 + 100 / 20000 * 16383,
						// 16383) ≈ (81.9, 16383).
						cx1 = cx2 + (cx1 - cx2) / (cy1 - cy2) * (Math.Sign(cy1) * 16383.0f - cy2);
						cy1 = Math.Sign(cy1) * 16383.0f;
					}
					if (Math.Abs(cy2) > 16383.0f)
					{
						cx2 = cx1 + (cx2 - cx1) / (cy2 - cy1) * (Math.Sign(cy2) * 16383.0f - cy1);
						cy2 = Math.Sign(cy2) * 16383.0f;
					}
				}
				// The same clipping is then applied in x, using the endpoints already adjusted in
				// y.
				if (rect.Width > 16383.0f)
				{
					if (Math.Abs(cx1) > 16383.0f)
					{
						cy1 = cy2 + (cy1 - cy2) / (cx1 - cx2) * (Math.Sign(cx1) * 16383.0f - cx2);
						cx1 = Math.Sign(cx1) * 16383.0f;
					}
					if (Math.Abs(cx2) > 16383.0f)
					{
						cy2 = cy1 + (cy2 - cy1) / (cx2 - cx1) * (Math.Sign(cx2) * 16383.0f - cx1);
						cx2 = Math.Sign(cx2) * 16383.0f;
					}
				}

				g.DrawLine(pen, cx1, cy1, cx2, cy2);
			}
		}
	}

	/// <summary>
	/// Marks a single domain position with a vertical line across the full chart height.
	/// </summary>
	class ProfileBoxDomainScalarPrimitive : IProfileBoxPrimitive, IScalarFloatDataHandler
	{
		float value;
		bool valid = false;

		public bool IsEmpty
		{
			get { return !valid; }
		}

		public void SetData(float v)
		{
			if (float.IsNaN(v) || float.IsInfinity(v))
			{
				valid = false;
				return;
			}
			value = v;
			valid = true;
		}

		public double DomainBegin
		{
			get { return value; }
		}

		public double DomainEnd
		{
			get { return value; }
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			if (!valid)
				return;
			// The line is drawn only if its rounded pixel column lies within 1 pixel of the chart
			// edges.
			int dx = (int)Math.Round(chartRect.X + (value - domainStart) * domainScale);

			// visible ?:
			if (dx >= chartRect.X - 1 && dx <= chartRect.Right + 1)
				g.DrawLine(pen, dx, chartRect.Top, dx, chartRect.Bottom);
		}
	}

	/// <summary>
	/// Shades a domain interval and draws its two bounding lines; SetData orders the two inputs, so
	/// min &lt;= max.
	/// </summary>
	class ProfileBoxDomainRangePrimitive : IProfileBoxPrimitive, IFloatRangeDataHandler
	{
		float min, max;
		bool valid = false;

		public bool IsEmpty
		{
			get { return !valid; }
		}

		public void SetData(float v1, float v2)
		{
			if (float.IsNaN(v1) || float.IsInfinity(v1) || float.IsNaN(v2) || float.IsInfinity(v2))
			{
				valid = false;
				return;
			}
			min = Math.Min(v1, v2);
			max = Math.Max(v1, v2);
			valid = true;
		}

		public double DomainBegin
		{
			get { return min; }
		}

		public double DomainEnd
		{
			get { return max; }
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			if (!valid)
				return;
			int dx1 = (int)Math.Round(chartRect.X + (min - domainStart) * domainScale);
			int dx2 = (int)Math.Round(chartRect.X + (max - domainStart) * domainScale);

			// visible ?:
			if (dx2 >= chartRect.X - 1 && dx1 <= chartRect.Right + 1)
			{
				// Ends far outside the view are pulled in to 10 pixels beyond the chart, which
				// keeps the fill rectangle small.
				if (dx1 < chartRect.X - 10)
					dx1 = chartRect.X - 10;
				if (dx2 > chartRect.Right + 10)
					dx2 = chartRect.Right + 10;
				// The fill uses the pen colour at alpha 80 out of 255.
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(80, pen.Color)))
					g.FillRectangle(brush, dx1, chartRect.Top, dx2 - dx1, chartRect.Height);
				g.DrawLine(pen, dx1, chartRect.Top, dx1, chartRect.Bottom);
				g.DrawLine(pen, dx2, chartRect.Top, dx2, chartRect.Bottom);
			}
		}
	}

	/// <summary>
	/// Draws a horizontal dashed line at a value on the vertical axis; it has no extent in the
	/// domain.
	/// </summary>
	class ProfileBoxScalarPrimitive : IProfileBoxPrimitive, ICustomPenCreator
	{
		double value;
		bool valid = false;

		public bool IsEmpty
		{
			get { return !valid; }
		}

		public void SetData(double v)
		{
			if (double.IsNaN(v) || double.IsInfinity(v))
			{
				valid = false;
				return;
			}
			value = v;
			valid = true;
		}

		/// <summary>
		/// Begin is +∞ and End is −∞, so a min/max union such as ProfileBoxPrimitivesArray.Update
		/// never widens because of this item.
		/// </summary>
		public double DomainBegin
		{
			get { return double.PositiveInfinity; }
		}

		public double DomainEnd
		{
			get { return double.NegativeInfinity; }
		}

		public Pen CreatePen(Color color, float width)
		{
			return new Pen(color, width * 0.75f) { DashStyle = DashStyle.Dash };
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			if (!valid)
				return;
			int dy = (int)Math.Round(chartRect.Bottom - 1 - (value - vOffset) * vScale);

			// visible ?:
			if (dy >= chartRect.Top - 1 && dy <= chartRect.Bottom + 1)
			{
				// "dash" which doesn't jump around ...
				double dashRef = pen.Width * 4.0f;
				// dashRef, four pen widths, is used as the dash period. The line starts dashOff
				// pixels further left so the dashes keep their place as the view scrolls. For
				// example, with width 2 and domainStart * domainScale = 13, dashRef is 8, dashOff
				// is 5, and the line starts 5.5 pixels left of the chart.
				double dashOff = Math.Round(domainStart * domainScale) % dashRef;
				if (dashOff < 0.0)
					dashOff += dashRef;
				g.DrawLine(pen, chartRect.Left - 0.5f - (float)dashOff, dy, chartRect.Right, dy);
			}
		}
	}

	/// <summary>
	/// Holds a pool of items of one type, drawn with a shared pen. The cached emptiness and extent
	/// change only when Update is called after items are changed.
	/// </summary>
	class ProfileBoxPrimitivesArray<T> : IProfileBoxPrimitive, ICustomPenCreator
		where T : class, IProfileBoxPrimitive, new()
	{
		T[] items = null;
		int itemsCount = 0;
		bool empty = true;
		double domainBegin = 0.0, domainEnd = 0.0;

		public bool IsEmpty
		{
			get { return empty; }
		}

		public double DomainBegin
		{
			get { return domainBegin; }
		}

		public double DomainEnd
		{
			get { return domainEnd; }
		}

		public Pen CreatePen(Color color, float width)
		{
			// T creates its own pen only if it implements ICustomPenCreator; otherwise null is
			// returned. A temporary instance is made just to ask for the pen.
			if (!typeof(ICustomPenCreator).IsAssignableFrom(typeof(T)))
				return null;
			T primitive = new T();
			return ((ICustomPenCreator)primitive).CreatePen(color, width);
		}

		public void Draw(Graphics g, Pen pen, Rectangle chartRect,
			double domainStart, double domainScale, double vOffset, double vScale)
		{
			// Only the first itemsCount items are drawn; spare capacity is ignored.
			for (int i = 0; i < itemsCount; i++)
				items[i].Draw(g, pen, chartRect, domainStart, domainScale, vOffset, vScale);
		}

		public void Resize(int size)
		{
			if (size < 0)
				throw new ArgumentException("Negative primitives count value in ProfileBoxPrimitivesArray.");
			// Storage is reallocated only when it is too small or more than four times the needed
			// size. Otherwise the existing instances, with their data, are reused.
			if (items == null || items.Length < size || items.Length > size * 4)
			{
				T[] newItems = new T[size];
				if (items != null)
				{
					// Kept items carry over, and new instances fill only the slots beyond the old
					// length.
					Array.Copy(items, newItems, Math.Min(items.Length, size));
					for (int i = items.Length; i < size; i++)
						newItems[i] = new T();
				}
				else
				{
					for (int i = 0; i < size; i++)
						newItems[i] = new T();
				}
				items = newItems;
			}
			itemsCount = size;
		}

		public int Count
		{
			get { return itemsCount; }
		}

		public T this[int index]
		{
			get
			{
				// The bounds check uses the logical count, not the capacity, so spare slots cannot
				// be reached.
				if (index < 0 || index >= itemsCount)
					throw new IndexOutOfRangeException();
				return items[index];
			}
		}

		public void Update()
		{
			// These locals shadow the fields, so the cached values change only at the end,
			// together.
			bool empty = true;
			double domainBegin = double.PositiveInfinity, domainEnd = double.NegativeInfinity;
			for (int i = 0; i < itemsCount; i++)
			{
				T item = items[i];
				// Empty items add nothing; the extent is the smallest begin and the largest end of
				// the non-empty items.
				if (!item.IsEmpty)
				{
					empty = false;
					if (item.DomainBegin < domainBegin)
						domainBegin = item.DomainBegin;
					if (item.DomainEnd > domainEnd)
						domainEnd = item.DomainEnd;
				}
			}
			// With no non-empty item, the extent is reported as 0 to 0 rather than as infinities.
			if (empty)
			{
				this.domainBegin = 0.0;
				this.domainEnd = 0.0;
				this.empty = true;
			}
			else
			{
				this.domainBegin = domainBegin;
				this.domainEnd = domainEnd;
				this.empty = false;
			}
		}

	}

}
