/*
 * Concrete 2D view box that gives each of its sixteen fixed primitives a default colour and
 * exposes those colours as designer properties. CreateFixedPrimitive is called by the base class
 * when a fixed primitive is first needed, and it picks a colour from a fixed table by cycling
 * through it with the primitive index. Each DataNColor property reads or writes the Color of the
 * matching DataN primitive, so touching any of them causes the base class to create all sixteen
 * primitives. The DefaultValue of each colour property follows the same cycling of the table,
 * which keeps designer serialization from writing unchanged colours.
 */
namespace HMI.Controls
{
	using System.ComponentModel;
	using System.Drawing;

	[LocalizedDescription("View2DBox.Desc")]
	[ToolboxBitmap(typeof(VideoBox), "View2D.png")]
	public class View2DBox : BaseView2DBox
	{
		/// <summary>
		/// Holds fewer entries than there are fixed primitives, so colours repeat for the later
		/// indices.
		/// </summary>
		static readonly uint[] colors=new uint[]
		{
			// 0xAARRGGBB
			0xff18a8fe, 0xffff8b17, 0xff00bb2f, 0xffc26af2, 0xff8affff, 0xffff5e5e,
			0xfff2d60d, 0xff4e28ff, 0xffc7833f, 0xff66ffa7, 0xff910f0f, 0xfffe00ff,
			0xff00bfa8
		};

		public View2DBox()
		{
		}

		protected override View2DBoxPrimitive CreateFixedPrimitive(int index)
		{
			// The index wraps with the modulo: index 13 reuses entry 0 and index 15 reuses entry
			// 2. The uint to int cast keeps the bit pattern in the default unchecked context, so
			// an entry with full alpha becomes a negative int that Color.FromArgb reads as the
			// same ARGB value.
			return new View2DBoxPrimitive(this, index) {Color=Color.FromArgb((int)colors[index%colors.Length])};
		}

		#region Properties

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=12)]
		[DefaultValue(typeof(Color), "#18a8fe")]
		[Description("Display color of the 1st primitive.")]
		public Color Data1Color
		{
			get {return Data1.Color;}
			set {Data1.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=22)]
		[DefaultValue(typeof(Color), "#ff8b17")]
		[Description("Display color of the 2nd primitive.")]
		public Color Data2Color
		{
			get {return Data2.Color;}
			set {Data2.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=32)]
		[DefaultValue(typeof(Color), "#00bb2f")]
		[Description("Display color of the 3rd primitive.")]
		public Color Data3Color
		{
			get {return Data3.Color;}
			set {Data3.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=42)]
		[DefaultValue(typeof(Color), "#c26af2")]
		[Description("Display color of the 4th primitive.")]
		public Color Data4Color
		{
			get {return Data4.Color;}
			set {Data4.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=52)]
		[DefaultValue(typeof(Color), "#8affff")]
		[Description("Display color of the 5th primitive.")]
		public Color Data5Color
		{
			get {return Data5.Color;}
			set {Data5.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=62)]
		[DefaultValue(typeof(Color), "#ff5e5e")]
		[Description("Display color of the 6th primitive.")]
		public Color Data6Color
		{
			get {return Data6.Color;}
			set {Data6.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=72)]
		[DefaultValue(typeof(Color), "#f2d60d")]
		[Description("Display color of the 7th primitive.")]
		public Color Data7Color
		{
			get {return Data7.Color;}
			set {Data7.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=82)]
		[DefaultValue(typeof(Color), "#4e28ff")]
		[Description("Display color of the 8th primitive.")]
		public Color Data8Color
		{
			get {return Data8.Color;}
			set {Data8.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=92)]
		[DefaultValue(typeof(Color), "#c7833f")]
		[Description("Display color of the 9th primitive.")]
		public Color Data9Color
		{
			get {return Data9.Color;}
			set {Data9.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=102)]
		[DefaultValue(typeof(Color), "#66ffa7")]
		[Description("Display color of the 10th primitive.")]
		public Color Data10Color
		{
			get {return Data10.Color;}
			set {Data10.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=112)]
		[DefaultValue(typeof(Color), "#910f0f")]
		[Description("Display color of the 11th primitive.")]
		public Color Data11Color
		{
			get {return Data11.Color;}
			set {Data11.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=122)]
		[DefaultValue(typeof(Color), "#fe00ff")]
		[Description("Display color of the 12th primitive.")]
		public Color Data12Color
		{
			get {return Data12.Color;}
			set {Data12.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=132)]
		[DefaultValue(typeof(Color), "#00bfa8")]
		[Description("Display color of the 13th primitive.")]
		public Color Data13Color
		{
			get {return Data13.Color;}
			set {Data13.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=142)]
		[DefaultValue(typeof(Color), "#18a8fe")]
		[Description("Display color of the 14th primitive.")]
		public Color Data14Color
		{
			get {return Data14.Color;}
			set {Data14.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=152)]
		[DefaultValue(typeof(Color), "#ff8b17")]
		[Description("Display color of the 15th primitive.")]
		public Color Data15Color
		{
			get {return Data15.Color;}
			set {Data15.Color=value;}
		}

		[Browsable(true)]
		[HMIBrowsable(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Category("Data")]
		[HMIPortProperty(HMIPortDirection.HiddenInput, SortingOrder=162)]
		[DefaultValue(typeof(Color), "#00bb2f")]
		[Description("Display color of the 16th primitive.")]
		public Color Data16Color
		{
			get {return Data16.Color;}
			set {Data16.Color=value;}
		}

		#endregion
	}
}
