/*
 * Provides an abstract zooming video box that draws up to sixteen fixed 2D primitives plus a
 * separate, lazily created collection of further primitives. The subclass builds each fixed
 * primitive through CreateFixedPrimitive, and all sixteen are created together on the first access
 * through any of Data1 to Data16. Line width, segment arrows, quality and the DataAlignment
 * transform are held in fields and pushed to existing primitives when they change, while new fixed
 * primitives pick them up in InitNewPrimitive. The width actually drawn is the user width divided
 * by the alignment scale and, depending on LineWidthScaling, by the zoom. Quality and transform
 * are reapplied when the graphic system starts, and each primitive is released when it terminates.
 */
namespace HMI.Controls
{
	using System;
	using System.ComponentModel;

	public abstract class BaseView2DBox : ZoomingVideoBox
	{
		/// <summary>
		/// Size of the fixed primitive array; Data1 to Data16 map to indices 0 to 15.
		/// </summary>
		protected const int MaxPrimitives = 16;
		/// <summary>
		/// Stays null until the first GetFixedPrimitive call, so every loop over it checks for null
		/// first.
		/// </summary>
		private View2DBoxPrimitive[] fixedPrimitives;
		/// <summary>
		/// Created on first read of Primitives and stays null until then.
		/// </summary>
		private View2DBoxPrimitivesCollection primitivesCollection;
		/// <summary>
		/// Defaults to None, the enum's zero value, which matches the DefaultValue on
		/// LineWidthScaling.
		/// </summary>
		private LineScalingMode lineScalingMode;
		private bool segmentArrows;

		private bool highQuality=true;
		private CoordinateSystem globalTransform=CoordinateSystem.Default;
		
		private float lineWidth=2.0f;
		/// <summary>
		/// Width currently given to the primitives, derived from lineWidth by
		/// UpdatePrimitivesLineWidth and cached so primitives are only touched when it really
		/// changes.
		/// </summary>
		private float scaledLineWidth=2.0f;

		/// <summary>
		/// Scale that the line width was last computed for; DataAlignment compares against it to
		/// skip width updates when only translation or rotation change.
		/// </summary>
		private float prevGlobalScale=CoordinateSystem.Default.Scale;

		protected BaseView2DBox()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		protected abstract View2DBoxPrimitive CreateFixedPrimitive(int index);

		/// <summary>
		/// Copies the current drawn width and arrow flag into a primitive so it starts matching the
		/// primitives that later setters update in place.
		/// </summary>
		internal void InitNewPrimitive(View2DBoxPrimitive primitive)
		{
			primitive.LineWidth=scaledLineWidth;
			primitive.SegmentArrows=segmentArrows;
		}

		/// <summary>
		/// The first call builds all sixteen primitives at once, each initialised with the current
		/// settings. An id outside 0 to 15 throws IndexOutOfRangeException from the array access.
		/// </summary>
		protected View2DBoxPrimitive GetFixedPrimitive(int id)
		{
			if (fixedPrimitives==null)
			{
				fixedPrimitives=new View2DBoxPrimitive[MaxPrimitives];
				for (int i=0; i<fixedPrimitives.Length; i++)
				{
					View2DBoxPrimitive primitive=CreateFixedPrimitive(i);
					InitNewPrimitive(primitive);
					fixedPrimitives[i]=primitive;
				}
			}
			return fixedPrimitives[id];
		}

		/// <summary>
		/// Reapplies quality and the stored alignment transform, which the DataAlignment setter
		/// only sends while a handle exists.
		/// </summary>
		protected override void OnGraphicSystemInitialized()
		{
			base.OnGraphicSystemInitialized();
			SetQuality(highQuality, highQuality);
			SetPrimitivesTransform(globalTransform.Translation.X,
				globalTransform.Translation.Y,
				globalTransform.RotationAngle,
				globalTransform.Scale);
		}

		/// <summary>
		/// Runs the base handler first, then releases the resources of every fixed and collection
		/// primitive created so far.
		/// </summary>
		protected override void OnGraphicSystemTerminating()
		{
			base.OnGraphicSystemTerminating();
			if (fixedPrimitives!=null)
				foreach (View2DBoxPrimitive primitive in fixedPrimitives)
					primitive.ReleasePrimitive();

			if (primitivesCollection!=null)
				foreach (View2DBoxPrimitive primitive in primitivesCollection)
					primitive.ReleasePrimitive();
		}

		/// <summary>
		/// Example: width 2 and alignment scale 0.5 give 4; with OnZoomOut and Zoom 0.5 this
		/// becomes 8, while with Zoom 2 it stays 4; with OnZoomInOut and Zoom 2 it becomes 2.
		/// </summary>
		private void UpdatePrimitivesLineWidth()
		{
			// The 0.0001 floor keeps a zero or negative scale from dividing by zero or flipping
			// the sign.
			float newWidth=lineWidth/Math.Max(0.0001f, globalTransform.Scale);

			switch(lineScalingMode)
			{
				case LineScalingMode.OnZoomOut :
					if (Zoom<1)
						newWidth=(float)(newWidth/Zoom);
					break;
				case LineScalingMode.OnZoomInOut :
					newWidth=(float)(newWidth/Zoom);
					break;
			}

			// Differences up to 0.00001 are ignored, so repeated zoom events with the same result
			// do not touch every primitive.
			if (Math.Abs(newWidth-scaledLineWidth)>0.00001f)
			{
				scaledLineWidth=newWidth;
				if (fixedPrimitives!=null)
					foreach (View2DBoxPrimitive primitive in fixedPrimitives)
						primitive.LineWidth=newWidth;

				if (primitivesCollection!=null)
					foreach (View2DBoxPrimitive primitive in primitivesCollection)
						primitive.LineWidth=newWidth;
			}
		}

		/// <summary>
		/// With mode None the width depends only on the alignment scale, so zoom changes need no
		/// recomputation; the width is updated before the base handler runs.
		/// </summary>
		protected override void OnImageTransformationChanged()
		{
			if (lineScalingMode!=LineScalingMode.None)
				UpdatePrimitivesLineWidth();
			base.OnImageTransformationChanged();
		}

		#region Properties

		/// <summary>
		/// None ignores zoom, OnZoomOut divides by the zoom only while it is below 1, OnZoomInOut
		/// always divides by the zoom.
		/// </summary>
		public enum LineScalingMode
		{
			None,
			OnZoomOut,
			OnZoomInOut
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[DefaultValue(LineScalingMode.None)]
		[Category("Appearance")]
		public LineScalingMode LineWidthScaling
		{
			get {return lineScalingMode;}
			set
			{
				if (lineScalingMode!=value)
				{
					lineScalingMode=value;
					UpdatePrimitivesLineWidth();
					Invalidate();
				}
			}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[DefaultValue(2.0f)]
		[AmrType("Real", Min=0.1, Max=30)]
		[Category("Appearance")]
		public float LineWidth
		{
			get {return lineWidth;}
			set
			{
				// Values are clamped to 0.1 through 30, so 50 becomes 30 and 0 becomes 0.1,
				// matching the AmrType range.
				value=Math.Max(0.1f, Math.Min(30, value));
				if (lineWidth!=value)
				{
					lineWidth=value;
					UpdatePrimitivesLineWidth();
					Invalidate();
				}
			}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[DefaultValue(false)]
		[Category("Appearance")]
		public bool ShowSegmentArrows
		{
			get {return segmentArrows;}
			set
			{
				if (segmentArrows!=value)
				{
					// Primitives not yet created receive the new value later through
					// InitNewPrimitive.
					segmentArrows=value;
					if (fixedPrimitives!=null)
						foreach (View2DBoxPrimitive primitive in fixedPrimitives)
							primitive.SegmentArrows=segmentArrows;
					if (primitivesCollection!=null)
						foreach (View2DBoxPrimitive primitive in primitivesCollection)
							primitive.SegmentArrows=segmentArrows;
					Invalidate();
				}
			}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[HMIPortProperty(HMIPortDirection.None)]
		[DefaultValue(true)]
		[Category("Appearance")]
		public bool HighQuality
		{
			get {return highQuality;}
			set
			{
				if (highQuality!=value)
				{
					highQuality=value;
					// The same flag is passed as both SetQuality arguments; no Invalidate is
					// issued here.
					SetQuality(value, value);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[HMIPortProperty(HMIPortDirection.Output)]
		public CoordinateSystem DataAlignment
		{
			get {return globalTransform;}
			set
			{
				if (globalTransform!=value)
				{
					globalTransform=value;
					// Without a handle only the field is stored; OnGraphicSystemInitialized
					// applies it later.
					if (IsHandleCreated)
					{
						SetPrimitivesTransform(globalTransform.Translation.X,
							globalTransform.Translation.Y,
							globalTransform.RotationAngle,
							globalTransform.Scale);
					}

					// Example: a scale change from 1 to 1.00005 skips the width update and
					// prevGlobalScale stays 1.
					if (Math.Abs(globalTransform.Scale-prevGlobalScale)>0.0001)
					{
						prevGlobalScale=globalTransform.Scale;
						UpdatePrimitivesLineWidth();
					}

					Invalidate();
				}
			}
		}

		public View2DBoxPrimitivesCollection Primitives
		{
			// Builds the collection with this control as owner on first read and returns the same
			// instance afterwards.
			get {return primitivesCollection==null ? primitivesCollection=new View2DBoxPrimitivesCollection(this) : primitivesCollection;}
		}

		[HMIPortProperty(HMIPortDirection.Input, SortingOrder=10)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("1st primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data1 {get {return GetFixedPrimitive(0);}}

		[HMIPortProperty(HMIPortDirection.Input, SortingOrder=20)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("2nd primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data2 {get {return GetFixedPrimitive(1);}}

		[HMIPortProperty(HMIPortDirection.Input, SortingOrder=30)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("3rd primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data3 {get {return GetFixedPrimitive(2);}}

		[HMIPortProperty(HMIPortDirection.Input, SortingOrder=40)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("4th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data4 {get {return GetFixedPrimitive(3);}}

		[HMIPortProperty(HMIPortDirection.Input, SortingOrder=50)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("5th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data5 {get {return GetFixedPrimitive(4);}}

		[HMIPortProperty(HMIPortDirection.Input, SortingOrder=60)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("6th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data6 {get {return GetFixedPrimitive(5);}}

		/// <summary>
		/// From Data7 onward the ports are declared as both input and output, unlike Data1 to
		/// Data6.
		/// </summary>
		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=70)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("7th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data7 {get {return GetFixedPrimitive(6);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=80)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("8th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data8 {get {return GetFixedPrimitive(7);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=90)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("9th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data9 {get {return GetFixedPrimitive(8);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=100)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("10th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data10 {get {return GetFixedPrimitive(9);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=110)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("11th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data11 {get {return GetFixedPrimitive(10);}}
		
		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=120)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("12th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data12 {get {return GetFixedPrimitive(11);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=130)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("13th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data13 {get {return GetFixedPrimitive(12);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=140)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("14th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data14 {get {return GetFixedPrimitive(13);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=150)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("15th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data15 {get {return GetFixedPrimitive(14);}}

		[HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder=160)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("16th primitive to be shown in the preview.")]
		[AmrType("Primitive2DData", IsNillable=true)]
		public View2DBoxPrimitive Data16 {get {return GetFixedPrimitive(15);}}

		#endregion
	}
}
