/*
 * Shows an image in a control and turns raw mouse input into image coordinates, both as events and
 * as stored points that the host reads once. Each WinForms mouse override stores a point through
 * SetMousePoint into the mousePoints array, in the slot chosen by MousePoint. It then raises the
 * matching Image* event with float coordinates from PointToImageSpaceF. The leftCapture and
 * rightCapture flags link a press to its release: an up point is stored only for a press that
 * landed inside the image, and losing capture counts as a release. Reading any point property
 * returns the stored value and empties its slot.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvlNet;
using VideoBoxBase;

namespace HMI.Controls {
	/// <summary>
	/// Argument of the Image* events. Location is in image coordinates as floats, so a point can
	/// lie between pixels. Only ImageMouseClick checks that it lies inside the image.
	/// </summary>
	public class ImageMouseEventArgs : EventArgs {
		public PointF Location {get;}
		public MouseButtons Button {get;}
		
		public float X {get {return Location.X;}}
		public float Y {get {return Location.Y;}}
		
		public ImageMouseEventArgs(PointF location, MouseButtons button) {
			Location = location;
			Button = button;
		}
	}
	
	[LocalizedDescription("VideoBox.Desc")]
	[ToolboxBitmap(typeof(VideoBox), "VideoBox.png")]
	public class VideoBox : VideoBoxBase.VideoBoxBase {
		/// <summary>
		/// Wrapper returned by the Image property; it forwards its SetImage calls back to this
		/// control.
		/// </summary>
		VideoBoxImage image;
		/// <summary>
		/// One nullable slot per MousePoint value; null means nothing new has been stored since
		/// that slot was last read.
		/// </summary>
		readonly Point?[] mousePoints;
		/// <summary>
		/// Last client position handled by OnMouseMove; OnMouseCaptureChanged also uses it as the
		/// release position.
		/// </summary>
		Point lastMouseMovePos;
		/// <summary>
		/// True while a left press that started inside the image waits for its release;
		/// rightCapture does the same for the right button.
		/// </summary>
		bool leftCapture;
		bool rightCapture;
		
		/// <summary>
		/// The mouse events below are raised whenever an image is shown, and ImageMouseClick alone
		/// is limited to points inside the image.
		/// </summary>
		[Category("Mouse")]
		[Browsable(true)]
		[HMIBrowsable(true)]
		public event ImageMouseEventHandler ImageMouseDown;
		[Category("Mouse")]
		[Browsable(true)]
		[HMIBrowsable(true)]
		public event ImageMouseEventHandler ImageMouseUp;
		[Category("Mouse")]
		[Browsable(true)]
		[HMIBrowsable(true)]
		public event ImageMouseEventHandler ImageMouseMove;
		[Category("Mouse")]
		[Browsable(true)]
		[HMIBrowsable(true)]
		public event ImageMouseEventHandler ImageMouseClick;
		
		public VideoBox() : base() {
			image = new VideoBoxImage(this);
			// Sized by the trailing MousePointsCount member, so a MousePoint value added before it
			// grows the array.
			mousePoints = new Point?[(int)MousePoint.MousePointsCount];
			// No real event reports this position, so the first OnMouseMove after construction or
			// after the pointer leaves is never skipped as a repeat.
			lastMouseMovePos = new Point(int.MinValue, int.MinValue);
			// UserMouse makes the control handle its own mouse input, and turning Selectable off
			// keeps clicks from giving it focus.
			SetStyle(ControlStyles.UserMouse, true);
			SetStyle(ControlStyles.Selectable, false);
		}

		/// <summary>
		/// Indexes into mousePoints; MousePointsCount must stay last because it sizes the array.
		/// </summary>
		enum MousePoint {
			MouseLeftClickPoint,
			MouseRightClickPoint,
			MouseLeftDownPoint,
			MouseRightDownPoint,
			MouseLeftUpPoint,
			MouseRightUpPoint,
			MouseMovePoint,
			MousePointsCount,
		}
		
		/// <summary>
		/// Stores the image-space position of a client point in slot n and returns whether it
		/// stored it. With no image or an empty client area, a point is stored only when
		/// out-of-image points are allowed, and then as Point.Empty. Otherwise, unless
		/// allowOutOfImage is set, the converted point must satisfy 0 &lt;= X &lt; ImageWidth and 0
		/// &lt;= Y &lt; ImageHeight. With a 640x480 image, (640, 10) is rejected and (639, 479) is
		/// kept.
		/// </summary>
		bool SetMousePoint(MousePoint n, Point point, bool allowOutOfImage) {
			Point pm;
			var cs = ClientSize;
			if (!this.HasImage || cs.Width < 1 || cs.Height < 1) {
				if (!allowOutOfImage) {return false;}
				pm = Point.Empty;
			} else {
				pm = this.PointToImageSpace(point);
				if (!allowOutOfImage) {
					if (pm.X < 0 || pm.Y < 0 || pm.X >= this.ImageWidth || pm.Y >= this.ImageHeight) {
						return false;
					}
				}
			}
			mousePoints[(int)n] = pm;
			return true;
		}
		
		/// <summary>
		/// Reads once: returns the stored point and clears the slot, so a second read before the
		/// next event gives null.
		/// </summary>
		Point? GetMousePoint(MousePoint n) {
			var point = mousePoints[(int)n];
			if (!point.HasValue) {return null;}
			mousePoints[(int)n] = null;
			return point;
		}
		
		ImageMouseEventArgs MouseArgsToImage(MouseEventArgs e) {
			return new ImageMouseEventArgs(this.PointToImageSpaceF(e.Location), e.Button);
		}

		#region Events
		
		protected override void OnMouseDown(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				// The flag becomes true only when the press lands inside the image; OnMouseUp and
				// OnMouseCaptureChanged check it to decide whether a release point is owed.
				this.leftCapture = SetMousePoint(MousePoint.MouseLeftDownPoint, e.Location, false);
			} else if (e.Button == MouseButtons.Right) {
				this.rightCapture = SetMousePoint(MousePoint.MouseRightDownPoint, e.Location, false);
			}
			// Raised for any button, the middle one too, with no bounds check.
			if (HasImage && ImageMouseDown != null) {
				ImageMouseDown(this, MouseArgsToImage(e));
			}
			base.OnMouseDown(e);
		}
		
		protected override void OnMouseUp(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				if (leftCapture) {
					// Points outside the image are allowed here, so a drag that starts on the
					// image and ends off it still reports its release.
					SetMousePoint(MousePoint.MouseLeftUpPoint, e.Location, true);
					leftCapture = false;
				}
			} else if (e.Button == MouseButtons.Right) {
				if (rightCapture) {
					SetMousePoint(MousePoint.MouseRightUpPoint, e.Location, true);
					rightCapture = false;
				}
			}
			if (HasImage && ImageMouseUp != null) {
				ImageMouseUp(this, MouseArgsToImage(e));
			}
			base.OnMouseUp(e);
		}
		
		protected override void OnMouseMove(MouseEventArgs e) {
			// A move message at an unchanged client position updates neither the point nor
			// ImageMouseMove, though the base handler still runs.
			if (lastMouseMovePos.X != e.Location.X || lastMouseMovePos.Y != e.Location.Y) {
				// While a press is pending, moves outside the image are still stored, so a drag
				// can be followed past the edges.
				SetMousePoint(MousePoint.MouseMovePoint, e.Location, leftCapture || rightCapture);
				lastMouseMovePos = e.Location;
				if (HasImage && ImageMouseMove != null) {
					ImageMouseMove(this, MouseArgsToImage(e));
				}
			}
			base.OnMouseMove(e);
		}
		
		protected override void OnMouseClick(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				SetMousePoint(MousePoint.MouseLeftClickPoint, e.Location, false);
			} else if (e.Button == MouseButtons.Right) {
				SetMousePoint(MousePoint.MouseRightClickPoint, e.Location, false);
			}
			if (HasImage && ImageMouseClick != null) {
				var args = MouseArgsToImage(e);
				// The bounds check uses float coordinates: with ImageWidth 640, X = 639.5 passes
				// and X = 640 does not.
				if (args.X >= 0 && args.Y >= 0 && args.X < ImageWidth && args.Y < ImageHeight) {
					ImageMouseClick(this, args);
				}
			}
			base.OnMouseClick(e);
		}
		
		protected override void OnMouseCaptureChanged(EventArgs e) {
			// If capture is lost while a press is pending, a release is stored at the last move
			// position, so no press is left without an up point.
			if (!Capture) {
				if (leftCapture) {
					SetMousePoint(MousePoint.MouseLeftUpPoint, lastMouseMovePos, true);
					leftCapture = false;
				}
				if (rightCapture) {
					SetMousePoint(MousePoint.MouseRightUpPoint, lastMouseMovePos, true);
					rightCapture = false;
				}
			}
			base.OnMouseCaptureChanged(e);
		}
		
		protected override void OnMouseLeave(EventArgs e) {
			// Resetting to the sentinel makes the first move after the pointer comes back count as
			// a change, even at the same position.
			lastMouseMovePos = new Point(int.MinValue, int.MinValue);
			base.OnMouseLeave(e);
		}
		
		#endregion
		
		/// <summary>
		/// A null image is passed on as a 0 by 0, depth 1, UInt8 description with zero pitch and a
		/// null data pointer. Otherwise the image's own size, depth, type, pitch and data pointer
		/// go to the base SetImage.
		/// </summary>
		public unsafe void SetImage(AvlNet.Image image) {
			if (image == null) {
				SetImage(0, 0, 1, ImagePixelType.UInt8, 0, (void*)0);
			} else {
				SetImage(
					image.Width, image.Height, image.Depth, image.Type, image.Pitch, image.Data.ToPointer()
					);
			}
		}

		#region VideoBoxImage

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("VideoBox.ImageDesc")]
		[HMIPortProperty(HMIPortDirection.Input, SortingOrder = -1)]
		public VideoBoxImage Image {get {return image;}}

		#endregion

		#region DisplayMode

		/// <summary>
		/// Redeclared with new only to add the HMIBrowsable attribute; both accessors go straight
		/// to the base property.
		/// </summary>
		[HMIBrowsable(true)]
		public new VideoBoxSizeMode SizeMode {
			get {return base.SizeMode;} set {base.SizeMode = value;}
		}

		[HMIBrowsable(true)]
		public new VideoBoxDisplayMode DisplayMode {
			get {return base.DisplayMode;} set {base.DisplayMode = value;}
		}

		#endregion
		
		#region MousePoints

		/// <summary>
		/// Each point property below reads through GetMousePoint, so it returns a value once per
		/// stored event and null after that.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.LeftClickDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? LeftClick {
			get {return GetMousePoint(MousePoint.MouseLeftClickPoint);}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.RightClickDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? RightClick {
			get {return GetMousePoint(MousePoint.MouseRightClickPoint);}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.LeftMouseDownDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? LeftMouseDown {
			get {return GetMousePoint(MousePoint.MouseLeftDownPoint);}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.RightMouseDownDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? RightMouseDown {
			get {return GetMousePoint(MousePoint.MouseRightDownPoint);}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.LeftMouseUpDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? LeftMouseUp {
			get {return GetMousePoint(MousePoint.MouseLeftUpPoint);}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.RightMouseUpDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? RightMouseUp {
			get {return GetMousePoint(MousePoint.MouseRightUpPoint);}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[LocalizedDescription("VideoBox.MouseMoveDesc")]
		[HMIPortProperty(HMIPortDirection.Output)]
		public Point? MouseMove {
			get {return GetMousePoint(MousePoint.MouseMovePoint);}
		}
		
		#endregion
	}
	
	/// <summary>
	/// Passes its arguments unchanged to the owning control's SetImage. Its constructor is
	/// internal, so only code in this assembly can create one.
	/// </summary>
	public class VideoBoxImage {
		VideoBoxBase.VideoBoxBase parent;

		internal VideoBoxImage(VideoBoxBase.VideoBoxBase parent) {
			this.parent = parent;
		}

		public void SetImage(int width, int height, int depth,
			ImagePixelType type, int pitch, IntPtr data) {
			parent.SetImage(width, height, depth, type, pitch, data);
		}
		
		public void SetImage(int width, int height, int depth,
			ImagePixelType type, int pitch, byte[] data) {
			parent.SetImage(width, height, depth, type, pitch, data);
		}
		
		/// <summary>
		/// Handles null like VideoBox.SetImage(AvlNet.Image): it becomes a 0 by 0 description with
		/// a null data pointer.
		/// </summary>
		public unsafe void SetImage(AvlNet.Image image) {
			if (image == null) {
				parent.SetImage(0, 0, 1, ImagePixelType.UInt8, 0, (void*)0);
			} else {
				parent.SetImage(
					image.Width, image.Height, image.Depth, image.Type, image.Pitch, image.Data.ToPointer()
					);
			}
		}

	}
}
