/*
 * Lets callers give a drawing primitive AvlNet geometry values in place of raw numbers. Each
 * single-value setter unpacks its struct or object into the scalar overload of the same name on
 * VideoBoxPrimitive. Each list setter follows one order: a null list calls ResetPrimitive.
 * Otherwise SetArrayItemsCount fixes the primitive type and item count, and only then is each item
 * written by index. Paths and regions are passed as raw data pointers with a computed length, not
 * by value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VideoBoxBase;
using AvlNet;

namespace HMI.Controls {
	public class View2DBoxPrimitive : VideoBoxPrimitive {
		/// <summary>
		/// Constructors are protected internal, so outside this assembly and its subclasses a
		/// primitive comes from View2DBoxPrimitivesCollection.Add.
		/// </summary>
		protected internal View2DBoxPrimitive(BaseView2DBox parent) : base(parent) {}
		protected internal View2DBoxPrimitive(BaseView2DBox parent, int zOrder) : base(parent, zOrder) {}

		#region  SetArc Overloads

		/// <summary>
		/// Center, radius, start angle and sweep angle are passed on in that order, with no unit
		/// conversion here.
		/// </summary>
		public void SetArc(Arc2D arc) {SetArc(arc.Center.X, arc.Center.Y, arc.Radius, arc.StartAngle, arc.SweepAngle);}

		public void SetArcArrayItem(int index, Arc2D arc) {
			SetArcArrayItem(index, arc.Center.X, arc.Center.Y, arc.Radius, arc.StartAngle, arc.SweepAngle);
		}

		/// <summary>
		/// An empty list sets a count of zero and does not reset; only null calls ResetPrimitive.
		/// For three arcs the count becomes 3 and items 0, 1 and 2 are written in list order.
		/// </summary>
		public void SetArcArray(IList<Arc2D> arcs) {
			if (arcs == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Arc, arcs.Count);
			for (int i=0;i<arcs.Count;i++) {SetArcArrayItem(i, arcs[i]);}
		}

		#endregion
		#region  SetBox Overloads
		
		/// <summary>
		/// Position and size are passed on as X, Y, Width, Height.
		/// </summary>
		public void SetBox(Box box) {SetBox(box.X, box.Y, box.Width, box.Height);}

		public void SetBoxArrayItem(int index, Box box) {
			SetBoxArrayItem(index, box.X, box.Y, box.Width, box.Height);
		}

		public void SetBoxArray(IList<Box> boxes) {
			if (boxes == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Box, boxes.Count);
			for (int i=0;i<boxes.Count;i++) {SetBoxArrayItem(i, boxes[i]);}
		}

		#endregion
		#region  SetCircle Overloads

		public void SetCircle(Circle2D circle) {SetCircle(circle.Center.X, circle.Center.Y, circle.Radius);}

		public void SetCircleArrayItem(int index, Circle2D circle) {
			SetCircleArrayItem(index, circle.Center.X, circle.Center.Y, circle.Radius);
		}

		public void SetCircleArray(IList<Circle2D> circles) {
			if (circles == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Circle, circles.Count);
			for (int i=0;i<circles.Count;i++) {SetCircleArrayItem(i, circles[i]);}
		}

		#endregion
		#region  SetCoordinateSystem Overloads
		
		/// <summary>
		/// Origin, angle and scale are passed on unchanged.
		/// </summary>
		public void SetCoordinateSystem(CoordinateSystem2D coord) {
			SetCoordinateSystem(coord.Origin.X, coord.Origin.Y, coord.Angle, coord.Scale);
		}

		public void SetCoordinateSystemArrayItem(int index, CoordinateSystem2D coord) {
			SetCoordinateSystemArrayItem(index, coord.Origin.X, coord.Origin.Y, coord.Angle, coord.Scale);
		}

		public void SetCoordinateSystemArray(IList<CoordinateSystem2D> coords) {
			if (coords== null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.CoordinateSystem, coords.Count);
			for (int i=0;i<coords.Count;i++) {SetCoordinateSystemArrayItem(i, coords[i]);}
		}
		#endregion
		#region  SetLine Overloads

		/// <summary>
		/// The line goes as its three coefficients A, B and C, not as two points.
		/// </summary>
		public void SetLine(Line2D line) {SetLine(line.A, line.B, line.C);}

		public void SetLineArrayItem(int index, Line2D line) {
			SetLineArrayItem(index, line.A, line.B, line.C);
		}

		public void SetLineArray(IList<Line2D> lines) {
			if (lines == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Line, lines.Count);
			for (int i=0;i<lines.Count;i++) {SetLineArrayItem(i, lines[i]);}
		}
		#endregion
		#region  SetPath Overloads

		/// <summary>
		/// A null path resets the whole primitive. Otherwise the path's data pointer goes on with
		/// path.Size * 8 as its length argument and the closed flag, so a Size of 10 passes 80.
		/// This method does not copy the data behind the pointer.
		/// </summary>
		public unsafe void SetPath(Path path) {
			if (path == null) {ResetPrimitive();return;}
			SetPath(((IntPtr)path.Data).ToPointer(), path.Size*8, path.Closed);
		}

		public unsafe void SetPathArrayItem(int index, Path path) {
			// Unlike SetPath, a null entry does not reset the primitive. The slot at index gets a
			// null pointer, zero length and open, and the other items stay in place.
			if (path == null) {
				SetPathArrayItem(index, null, 0, false);
				return;
			}
			SetPathArrayItem(index, ((IntPtr)path.Data).ToPointer(), path.Size*8, path.Closed);
		}
		
		public void SetPathArray(IList<Path> paths) {
			if (paths == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Path, paths.Count);
			for (int i=0;i<paths.Count;i++) {SetPathArrayItem(i, paths[i]);}
		}
		#endregion
		#region  SetPoint Overloads
		
		public void SetPoint(Point2D point) {SetPoint(point.X, point.Y);}
		/// <summary>
		/// The PointF overloads let WinForms points, such as ImageMouseEventArgs.Location, be drawn
		/// without first turning them into Point2D.
		/// </summary>
		public void SetPoint(PointF point) {SetPoint(point.X, point.Y);}

		public void SetPointArrayItem(int index, Point2D point) {SetPointArrayItem(index, point.X, point.Y);}
		public void SetPointArrayItem(int index, PointF point) {SetPointArrayItem(index, point.X, point.Y);}

		/// <summary>
		/// Lists of Point2D and of PointF use the same Point primitive type and the same fill
		/// order.
		/// </summary>
		public void SetPointArray(IList<Point2D> points) {
			if (points == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Point, points.Count);
			for (int i=0;i<points.Count;i++) {SetPointArrayItem(i, points[i]);}
		}
		
		public void SetPointArray(IList<PointF> points) {
			if (points == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Point, points.Count);
			for (int i=0;i<points.Count;i++) {SetPointArrayItem(i, points[i]);}
		}
		#endregion
		#region  SetRectangle Overloads

		public void SetRectangle(Rectangle2D rect) {
			SetRectangle(rect.Origin.X, rect.Origin.Y, rect.Width, rect.Height, rect.Angle);
		}

		public void SetRectangleArrayItem(int index, Rectangle2D rect) {
			SetRectangleArrayItem(index, rect.Origin.X, rect.Origin.Y,
				rect.Width, rect.Height, rect.Angle);
		}

		public void SetRectangleArray(IList<Rectangle2D> rects) {
			if (rects == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Rectangle, rects.Count);
			for (int i=0;i<rects.Count;i++) {SetRectangleArrayItem(i, rects[i]);}
		}
		#endregion
		#region  SetRegion Overloads

		/// <summary>
		/// A null region resets the primitive. Otherwise the frame size and data pointer go on with
		/// region.Size * 6 as the length, so a Size of 4 passes 24.
		/// </summary>
		public unsafe void SetRegion(AvlNet.Region region) {
			if (region == null) {ResetPrimitive();return;}
			SetRegion(region.FrameWidth, region.FrameHeight, ((IntPtr)region.Data).ToPointer(), region.Size*6);
		}

		public unsafe void SetRegionArrayItem(int index, AvlNet.Region region) {
			// A null entry writes an empty slot (0 by 0 frame, null pointer, zero length) and
			// leaves the rest of the array as it is.
			if (region == null) {
				SetRegionArrayItem(index, 0, 0, null, 0);
				return;
			}
			SetRegionArrayItem(index, region.FrameWidth, region.FrameHeight, ((IntPtr)region.Data).ToPointer(), region.Size*6);
		}

		public void SetRegionArray(IList<AvlNet.Region> regions) {
			if (regions == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Region, regions.Count);
			for (int i=0;i<regions.Count;i++) {SetRegionArrayItem(i, regions[i]);}
		}
		#endregion
		#region  SetSegment Overloads
		
		/// <summary>
		/// Both overloads flatten two endpoints into four coordinates, Point1 first and then
		/// Point2.
		/// </summary>
		public void SetSegment(Segment2D segment) {SetSegment(segment.Point1.X, segment.Point1.Y, segment.Point2.X, segment.Point2.Y);}
		public void SetSegment(Point2D p1, Point2D p2) {SetSegment(p1.X, p1.Y, p2.X, p2.Y);}

		public void SetSegmentArrayItem(int index, Segment2D segment) {
			SetSegmentArrayItem(index, segment.Point1.X, segment.Point1.Y,
				segment.Point2.X, segment.Point2.Y);
		}

		public void SetSegmentArrayItem(int index, Point2D p1, Point2D p2) {
			SetSegmentArrayItem(index, p1.X, p1.Y, p2.X, p2.Y);
		}

		public void SetSegmentArray(IList<Segment2D> segments) {
			if (segments == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.Segment, segments.Count);
			for (int i=0;i<segments.Count;i++) {SetSegmentArrayItem(i, segments[i]);}
		}

		#endregion
		#region  SetShape Overloads

		/// <summary>
		/// The shape's frame rectangle is unpacked as origin, size and angle, and the mask is
		/// passed along as the last argument.
		/// </summary>
		public void SetShapeRegion(ShapeRegionDeprecated shape) {
			SetShapeRegion(shape.Frame.Origin.X, shape.Frame.Origin.Y,
				shape.Frame.Width, shape.Frame.Height, shape.Frame.Angle, shape.Mask);
		}

		public void SetShapeRegionArrayItem(int index, ShapeRegionDeprecated shape) {
			SetShapeRegionArrayItem(index, shape.Frame.Origin.X, shape.Frame.Origin.Y,
				shape.Frame.Width, shape.Frame.Height, shape.Frame.Angle, shape.Mask);
		}

		public void SetShapeRegionArray(IList<ShapeRegionDeprecated> shapes) {
			if (shapes == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.ShapeRegion, shapes.Count);
			for (int i=0;i<shapes.Count;i++) {SetShapeRegionArrayItem(i, shapes[i]);}
		}
		#endregion
		#region  SetStringLabel Overloads

		/// <summary>
		/// Position and text are passed on; this method does not check the text for null.
		/// </summary>
		public void SetStringLabel(StringLabel label) {
			SetStringLabel(label.Position.X, label.Position.Y, label.Text);
		}

		public void SetStringLabelArrayItem(int index, StringLabel label) {
			SetStringLabelArrayItem(index, label.Position.X, label.Position.Y, label.Text);
		}

		public void SetStringLabelArray(IList<StringLabel> labels) {
			if (labels == null) {ResetPrimitive();return;}
			SetArrayItemsCount(VideoBoxPrimitiveType.StringLabel, labels.Count);
			for (int i=0;i<labels.Count;i++) {SetStringLabelArrayItem(i, labels[i]);}
		}
		#endregion
		#region  SetLabeledShape/Box Overloads
		
		/// <summary>
		/// The rectangle's X, Y, size and angle are passed on together with the label text in one
		/// call.
		/// </summary>
		public void SetLabeledRectangle(Rectangle2D rectangle, string text) {
			SetLabeledRectangle(rectangle.X, rectangle.Y,
				rectangle.Width, rectangle.Height, rectangle.Angle, text);
		}
		
		public void SetLabeledRectangleArrayItem(int index, Rectangle2D rectangle, string text) {
			SetLabeledRectangleArrayItem(index, rectangle.X, rectangle.Y,
				rectangle.Width, rectangle.Height, rectangle.Angle, text);
		}
		
		#endregion
	}

}
