/*
 * A Windows Forms control that shows up to eight shapes in a 3D scene drawn by the
 * View3D.DirectX3DView held in dx, with mouse rotate, pan, zoom and a point probe. Callers fill
 * the scene through Data1 to Data8: each DataItem asks the control for a primitive slot in dx on
 * first use, writes geometry and color there and invalidates the control, and OnPaint then lets dx
 * draw. The camera lives in the view fields as yaw, pitch, distance and a center, seeded from
 * InitialViewState and pushed to dx after every change. dx.Init follows handle creation outside
 * design mode, and dx.Cleanup follows handle destruction.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using View3D = AvlNet.View3D;
using System.Drawing.Design;
using System.Runtime.CompilerServices;

namespace HMI.Controls
{
    /// <summary>
    /// Owns dx and the eight DataItem slots. The view fields are the source of truth for the
    /// camera, and every change to them is copied into dx through SetViewEyePos or
    /// SetViewTranslation before a repaint is requested.
    /// </summary>
    [ToolboxBitmap(typeof(View3DBox), "View3D.png")]
    [LocalizedDescriptionAttribute("View3DBox.Desc")]
    public class View3DBox : Control
    {
        /// <summary>
        /// Each member takes its numeric value from the matching View3D.View3DWorldOrientation
        /// member, so WorldOrientation can cast between the two enums in both directions without a
        /// lookup.
        /// </summary>
        public enum WorldOrientationMode
        {
            RightHanded_ZUp = View3D.View3DWorldOrientation.View3DWorldOrientation_RightHanded_ZUp,
            RightHanded_YUp = View3D.View3DWorldOrientation.View3DWorldOrientation_RightHanded_YUp,
            LeftHanded_ZUp = View3D.View3DWorldOrientation.View3DWorldOrientation_LeftHanded_ZUp,
            LeftHanded_YUp = View3D.View3DWorldOrientation.View3DWorldOrientation_LeftHanded_YUp
        }

        /// <summary>
        /// Starting camera pose edited in the designer. Yaw and pitch are in degrees and are
        /// converted to radians wherever the control copies them into viewYaw and viewPitch. The
        /// AmrType limits are metadata only; the setters store any float. The control reads these
        /// values in OnHandleCreated, ResetView, SetAutoViewState (angles only) and the translation
        /// reset on double click, so edits made after construction take effect at those points.
        /// </summary>
        [TypeConverter(typeof(ViewStateConverter))]
        public sealed class ViewState
        {
            //No ShouldSerialize methods are present. The default values will not be persisted in any way.
            //ContentPropertyAttram needs Browsable(true) to work:
            // https://github.com/dotnet/winforms/issues/2086
            [Browsable(true)]
            [LocalizedDescriptionAttribute("View3DBox.ViewState.RotationYawDesc")]
            [DefaultValue(DefaultYaw)]
            [AmrType("Real", Min = -180, Max = 180)]
            public float RotationYaw { get; set; }

            //No ShouldSerialize methods are present. The default values will not be persisted in any way.
            //ContentPropertyAttram needs Browsable(true) to work:
            // https://github.com/dotnet/winforms/issues/2086
            [Browsable(true)]
            [LocalizedDescriptionAttribute("View3DBox.ViewState.RotationPitchDesc")]
            [DefaultValue(DefaultPitch)]
            [AmrType("Real", Min = -90, Max = 90)]
            public float RotationPitch { get; set; }

            //No ShouldSerialize methods are present. The default values will not be persisted in any way.
            //ContentPropertyAttram needs Browsable(true) to work:
            // https://github.com/dotnet/winforms/issues/2086
            [Browsable(true)]
            [LocalizedDescriptionAttribute("View3DBox.ViewState.DistanceDesc")]
            [DefaultValue(DefaultEyePosDist)]
            [AmrType("Real", Min = MinEyePosDist, Max = MaxEyePosDist)]
            public float Distance { get; set; }

            //No ShouldSerialize methods are present. The default values will not be persisted in any way.
            //ContentPropertyAttram needs Browsable(true) to work:
            // https://github.com/dotnet/winforms/issues/2086
            [Browsable(true)]
            [LocalizedDescriptionAttribute("View3DBox.ViewState.TranslationXDesc")]
            [DefaultValue(0f)]
            [AmrType("Real", Min = -MaxEyePosDist, Max = MaxEyePosDist)]
            public float TranslationX { get; set; }

            //No ShouldSerialize methods are present. The default values will not be persisted in any way.
            //ContentPropertyAttram needs Browsable(true) to work:
            // https://github.com/dotnet/winforms/issues/2086
            [Browsable(true)]
            [LocalizedDescriptionAttribute("View3DBox.ViewState.TranslationYDesc")]
            [DefaultValue(0f)]
            [AmrType("Real", Min = -MaxEyePosDist, Max = MaxEyePosDist)]
            public float TranslationY { get; set; }

            //No ShouldSerialize methods are present. The default values will not be persisted in any way.
            //ContentPropertyAttram needs Browsable(true) to work:
            // https://github.com/dotnet/winforms/issues/2086
            [Browsable(true)]
            [LocalizedDescriptionAttribute("View3DBox.ViewState.TranslationZDesc")]
            [DefaultValue(0f)]
            [AmrType("Real", Min = -MaxEyePosDist, Max = MaxEyePosDist)]
            public float TranslationZ { get; set; }

            /// <summary>
            /// Starts from the control's constants, 15 degrees yaw, 30 degrees pitch, distance 400
            /// and no translation, which match the DefaultValue attributes above.
            /// </summary>
            public ViewState()
            {
                RotationYaw = View3DBox.DefaultYaw;
                RotationPitch = View3DBox.DefaultPitch;
                Distance = View3DBox.DefaultEyePosDist;
                TranslationX = 0;
                TranslationY = 0;
                TranslationZ = 0;
            }
        }

        /// <summary>
        /// Lets the property grid expand a ViewState into its six properties while the collapsed
        /// row shows an empty string instead of the type name.
        /// </summary>
        internal class ViewStateConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Only text conversion is replaced; every other conversion, including the property
                // list used for expansion, stays with ExpandableObjectConverter.
                if (destinationType == typeof(string))
                    return "";
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>
        /// One drawable slot of the scene. It holds an id into dx, -1 until the first Set call
        /// allocates a slot of that call's primitive type, plus an ARGB color kept even before
        /// allocation. Every setter writes to parent.dx and then invalidates the parent so the next
        /// paint shows the change. Array shapes need SetArrayItemsCount before any array-item
        /// setter; the SetXxxArray helpers keep that order. A null list, grid or surface clears the
        /// slot through ResetPrimitive instead of throwing.
        /// </summary>
        public sealed class DataItem
        {
            /// <summary>
            /// Owning control, used for its dx view, AddPrimitive and Invalidate.
            /// </summary>
            private readonly View3DBox parent;
            /// <summary>
            /// Id returned by parent.AddPrimitive; negative means no slot yet. Once valid it is
            /// never set back, so ResetPrimitive empties the slot but the item keeps it.
            /// </summary>
            private int primitiveId;
            /// <summary>
            /// Stored as the uint form of Color.ToArgb so it can be applied by InitPrimitive
            /// whenever the slot is allocated later.
            /// </summary>
            private uint color;

            /// <summary>
            /// Only the control creates items, one per array entry in its constructor; a null
            /// parent is rejected at once because every other member dereferences it.
            /// </summary>
            internal DataItem(View3DBox parent, uint color)
            {
                if (parent == null)
                    throw new ArgumentNullException("parent");
                this.parent = parent;
                this.primitiveId = -1;
                this.color = color;
            }

            /// <summary>
            /// The early return makes repeated calls harmless, so only the first Set call decides
            /// the primitive type of the slot.
            /// </summary>
            private void InitPrimitive(View3D.Primitive3DType type)
            {
                if (primitiveId >= 0)
                    return;
                // Goes through the control rather than dx directly so the window handle, and with
                // it dx.Init, exists before a slot is requested.
                primitiveId = parent.AddPrimitive(type);
                // A negative id leaves primitiveId negative, so a later Set call tries to allocate
                // again after the exception.
                if (primitiveId < 0)
                    throw new InvalidOperationException("Unable to allocate View3D primitive slot.");
                // Applying the stored color right after allocation is how a color set before any
                // data reaches dx.
                parent.dx.SetPrimitiveColor(primitiveId, color);
            }

            /// <summary>
            /// Nothing happens when no slot exists or dx already reports it empty, which avoids a
            /// repaint for a call that changes nothing.
            /// </summary>
            public void ResetPrimitive()
            {
                if (primitiveId < 0)
                    return;
                if (!parent.dx.IsPrimitiveEmpty(primitiveId))
                {
                    parent.dx.ResetPrimitive(primitiveId);
                    parent.Invalidate();
                }
            }

            /// <summary>
            /// True both before any slot is allocated and when dx holds no data for the slot.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (primitiveId < 0)
                        return true;
                    return parent.dx.IsPrimitiveEmpty(primitiveId);
                }
            }

            /// <summary>
            /// The setter compares ARGB values, so assigning a named color equal in ARGB to the
            /// current one causes no repaint.
            /// </summary>
            public Color Color
            {
                get { return Color.FromArgb((int)color); }
                set
                {
                    uint new_color = (uint)value.ToArgb();
                    if (color != new_color)
                    {
                        color = new_color;
                        // Before allocation only the field changes; InitPrimitive later passes it
                        // to dx.
                        if (primitiveId >= 0)
                        {
                            parent.dx.SetPrimitiveColor(primitiveId, color);
                            parent.Invalidate();
                        }
                    }
                }
            }

            /// <summary>
            /// Sizes an array slot and must run before the array-item setters, which throw while
            /// primitiveId is negative. The given type is used only if this call allocates the
            /// slot.
            /// </summary>
            public void SetArrayItemsCount(View3D.Primitive3DType primitiveType, int count)
            {
                if (primitiveId < 0)
                    InitPrimitive(primitiveType);
                parent.dx.SetArrayPrimitiveItemsCount(primitiveId, primitiveType, count);
                parent.Invalidate();
            }

            /// <summary>
            /// Hands dx the caller's buffer, its size in bytes as given and the width by height
            /// layout, allocating a point-cloud slot on first use.
            /// </summary>
            public unsafe void SetPointCloud(void* data, int dataSize, int width, int height)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_PointCloud);
                parent.dx.SetPointCloudPrimitiveDataXYZ(primitiveId, data, dataSize, width, height);
                parent.Invalidate();
            }

            public unsafe void SetPointCloud(IntPtr data, int dataSize, int width, int height)
            {
                SetPointCloud(data.ToPointer(), dataSize, width, height);
            }

            /// <summary>
            /// Treats the buffer as one row: for 100 points it passes 100 * 3 * 4 = 1200 as the
            /// data size, width 100 and height 1.
            /// </summary>
            public unsafe void SetPointCloud(IntPtr data, int pointsCount)
            {
                SetPointCloud(data.ToPointer(), pointsCount * 3 * 4, pointsCount, 1);
            }

            /// <summary>
            /// A surface also goes into a point-cloud slot; dx receives the dimensions, the type
            /// code, the row pitch, the buffer and the offset and scale of each axis.
            /// </summary>
            public unsafe void SetSurface(int width, int height, int type, int pitch, void* data, int dataSize, double xOffset, double xScale, double yOffset, double yScale, double zOffset, double zScale)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_PointCloud);
                parent.dx.SetPointCloudPrimitiveSurface(primitiveId, width, height, type, pitch, data, dataSize, xOffset, xScale, yOffset, yScale, zOffset, zScale);
                parent.Invalidate();
            }

            public unsafe void SetSurface(int width, int height, int type, int pitch, IntPtr data, int dataSize, double xOffset, double xScale, double yOffset, double yScale, double zOffset, double zScale)
            {
                SetSurface(width, height, type, pitch, data.ToPointer(), dataSize, xOffset, xScale, yOffset, yScale, zOffset, zScale);
            }

            /// <summary>
            /// Uses the same byte formula as the count overload but keeps the grid's Width by
            /// Height layout; a grid with Size 307200 is sent with 307200 * 12 = 3686400.
            /// </summary>
            public void SetPoint3DGrid(AvlNet.Point3DGrid grid)
            {
                if(grid == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetPointCloud(grid.Data, grid.Size*3*4, grid.Width, grid.Height);
            }

            /// <summary>
            /// The size passed is Pitch * Height, so a surface with Pitch 2560 and Height 480 is
            /// sent with 1228800.
            /// </summary>
            public void SetSurface(AvlNet.Surface surface)
            {
                if (surface == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetSurface(surface.Width, surface.Height, (int)surface.Type, surface.Pitch, surface.Data, surface.Pitch*surface.Height, surface.XOffset, surface.XScale, surface.YOffset, surface.YScale, surface.ZOffset, surface.ZScale);
            }
            
            /// <summary>
            /// Takes the plane coefficients A, B, C and D in that order and allocates a plane slot
            /// on first use.
            /// </summary>
            public void SetPlane(float A, float B, float C, float D)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DPlane);
                parent.dx.SetPlane3DPrimitive(primitiveId, A, B, C, D);
                parent.Invalidate();
            }

            public void SetPlane(AvlNet.Plane3D plane)
            {
                SetPlane(plane.A, plane.B, plane.C, plane.D);
            }

            /// <summary>
            /// A, B and C come from the circle's plane, (cx, cy, cz) from its center and r is the
            /// radius.
            /// </summary>
            public void SetCircle(float A, float B, float C, float cx, float cy, float cz, float r)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DCircle);
                parent.dx.SetCircle3DPrimitive(primitiveId, A, B, C, cx, cy, cz, r);
                parent.Invalidate();
            }

            public void SetCircle(AvlNet.Circle3D circle)
            {
                SetCircle(circle.Plane.A, circle.Plane.B, circle.Plane.C, circle.Center.X, circle.Center.Y, circle.Center.Z, circle.Radius);
            }

            /// <summary>
            /// Requires an allocated slot, normally sized by SetArrayItemsCount; the index goes to
            /// dx as given.
            /// </summary>
            public void SetCircleArrayItem(int index, float A, float B, float C, float cx, float cy, float cz, float r)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetCircle3DArrayPrimitiveItem(primitiveId, index, A, B, C, cx, cy, cz, r);
                parent.Invalidate();
            }

            public void SetCircleArrayItem(int index, AvlNet.Circle3D circle)
            {
                SetCircleArrayItem(index, circle.Plane.A, circle.Plane.B, circle.Plane.C, circle.Center.X, circle.Center.Y, circle.Center.Z, circle.Radius);
            }

            /// <summary>
            /// Null clears the slot; otherwise the count is set first and items 0 to Count - 1 are
            /// written in order, so an empty list leaves an array of zero items. Each item call
            /// invalidates the parent, but Invalidate only queues a repaint, so a long list still
            /// leads to one later paint rather than one per item.
            /// </summary>
            public void SetCircleArray(IList<AvlNet.Circle3D> circles)
            {
                if (circles == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_3DCircleArray, circles.Count);
                for (int i = 0; i < circles.Count; i++)
                    SetCircleArrayItem(i, circles[i]);
            }

            /// <summary>
            /// Center (x, y, z) and radius r; the first call allocates a sphere slot.
            /// </summary>
            public void SetSphere(float x, float y, float z, float r)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DSphere);
                parent.dx.SetSphere3DPrimitive(primitiveId, x, y, z, r);
                parent.Invalidate();
            }

            public void SetSphere(AvlNet.Sphere3D sphere)
            {
                SetSphere(sphere.Center.X, sphere.Center.Y, sphere.Center.Z, sphere.Radius);
            }

            /// <summary>
            /// Throws while no slot exists; call SetArrayItemsCount or SetSphereArray first.
            /// </summary>
            public void SetSphereArrayItem(int index, float x, float y, float z, float r)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetSphere3DArrayPrimitiveItem(primitiveId, index, x, y, z, r);
                parent.Invalidate();
            }

            public void SetSphereArrayItem(int index, AvlNet.Sphere3D sphere)
            {
                SetSphereArrayItem(index, sphere.Center.X, sphere.Center.Y, sphere.Center.Z, sphere.Radius);
            }

            /// <summary>
            /// For three spheres this sets a count of 3 and then writes indices 0, 1 and 2; a null
            /// list clears the slot.
            /// </summary>
            public void SetSphereArray(IList<AvlNet.Sphere3D> spheres)
            {
                if (spheres == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_3DSphereArray, spheres.Count);
                for (int i = 0; i < spheres.Count; i++)
                    SetSphereArrayItem(i, spheres[i]);
            }

            /// <summary>
            /// A single point; the first call allocates a point slot.
            /// </summary>
            public void SetPoint(float x, float y, float z)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DPoint);
                parent.dx.SetPoint3DPrimitive(primitiveId, x, y, z);
                parent.Invalidate();
            }
            
            public void SetPoint(AvlNet.Point3D point)
            {
                SetPoint(point.X, point.Y, point.Z);
            }

            /// <summary>
            /// Throws while no slot exists; the index is written without a range check here.
            /// </summary>
            public void SetPointArrayItem(int index, float x, float y, float z)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetPoint3DArrayPrimitiveItem(primitiveId, index, x, y, z);
                parent.Invalidate();
            }

            public void SetPointArrayItem(int index, AvlNet.Point3D point)
            {
                SetPointArrayItem(index, point.X, point.Y, point.Z);
            }

            /// <summary>
            /// Same order as the other array helpers: count first, then each point by index.
            /// </summary>
            public void SetPointArray(IList<AvlNet.Point3D> points)
            {
                if (points == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_3DPointArray, points.Count);
                for (int i = 0; i < points.Count; i++)
                    SetPointArrayItem(i, points[i]);
            }

            /// <summary>
            /// Two endpoints (x1, y1, z1) and (x2, y2, z2), allocating a segment slot on first use.
            /// </summary>
            public void SetSegment(float x1, float y1, float z1, float x2, float y2, float z2)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DSegment);
                parent.dx.SetSegment3DPrimitive(primitiveId, x1, y1, z1, x2, y2, z2);
                parent.Invalidate();
            }

            public void SetSegment(AvlNet.Segment3D segment)
            {
                SetSegment(segment.Point1.X, segment.Point1.Y, segment.Point1.Z, segment.Point2.X, segment.Point2.Y, segment.Point2.Z);
            }

            /// <summary>
            /// Throws while no slot exists; size the array first.
            /// </summary>
            public void SetSegmentArrayItem(int index, float x1, float y1, float z1, float x2, float y2, float z2)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetSegment3DArrayPrimitiveItem(primitiveId, index, x1, y1, z1, x2, y2, z2);
                parent.Invalidate();
            }

            public void SetSegmentArrayItem(int index, AvlNet.Segment3D segment)
            {
                SetSegmentArrayItem(index, segment.Point1.X, segment.Point1.Y, segment.Point1.Z, segment.Point2.X, segment.Point2.Y, segment.Point2.Z);
            }

            /// <summary>
            /// Null clears the slot; otherwise the segment count is set and each segment is written
            /// by index.
            /// </summary>
            public void SetSegmentArray(IList<AvlNet.Segment3D> segments)
            {
                if (segments == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_3DSegmentArray, segments.Count);
                for (int i = 0; i < segments.Count; i++)
                    SetSegmentArrayItem(i, segments[i]);
            }

            /// <summary>
            /// A planar segment: only x and y of the two endpoints are passed to dx.
            /// </summary>
            public void SetSegment2D(float x1, float y1, float x2, float y2)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_2DSegment);
                parent.dx.SetSegment2DPrimitive(primitiveId, x1, y1, x2, y2);
                parent.Invalidate();
            }

            public void SetSegment2D(AvlNet.Segment2D segment)
            {
                SetSegment2D(segment.Point1.X, segment.Point1.Y, segment.Point2.X, segment.Point2.Y);
            }

            /// <summary>
            /// Throws while no slot exists; the item goes to dx through
            /// SetSegment2D3DArrayPrimitiveItem.
            /// </summary>
            public void SetSegment2DArrayItem(int index, float x1, float y1, float x2, float y2)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetSegment2D3DArrayPrimitiveItem(primitiveId, index, x1, y1, x2, y2);
                parent.Invalidate();
            }

            public void SetSegment2DArrayItem(int index, AvlNet.Segment2D segment)
            {
                SetSegment2DArrayItem(index, segment.Point1.X, segment.Point1.Y, segment.Point2.X, segment.Point2.Y);
            }

            /// <summary>
            /// Null clears the slot; otherwise sizes the 2D segment array and fills it by index.
            /// </summary>
            public void SetSegment2DArray(IList<AvlNet.Segment2D> segments)
            {
                if (segments == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_2DSegmentArray, segments.Count);
                for (int i = 0; i < segments.Count; i++)
                    SetSegment2DArrayItem(i, segments[i]);
            }

            /// <summary>
            /// The float parameters dx, dy and dz are local values; the view is still reached
            /// through parent.dx, so they do not collide with the control's field.
            /// </summary>
            public void SetBox(float x, float y, float z, float dx, float dy, float dz)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DBox);
                parent.dx.SetBox3DPrimitive(primitiveId, x, y, z, dx, dy, dz);
                parent.Invalidate();
            }

            /// <summary>
            /// Maps X, Y, Z and XLength, YLength, ZLength of the box to the six values in that
            /// order.
            /// </summary>
            public void SetBox(AvlNet.Box3D box)
            {
                SetBox(box.X, box.Y, box.Z, box.XLength, box.YLength, box.ZLength);
            }

            /// <summary>
            /// Throws while no slot exists; size the array first.
            /// </summary>
            public void SetBoxArrayItem(int index, float x, float y, float z, float dx, float dy, float dz)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetBox3DArrayPrimitiveItem(primitiveId, index, x, y, z, dx, dy, dz);
                parent.Invalidate();
            }
            public void SetBoxArrayItem(int index, AvlNet.Box3D box)
            {
                SetBoxArrayItem(index, box.X, box.Y, box.Z, box.XLength, box.YLength, box.ZLength);
            }

            /// <summary>
            /// Null clears the slot; otherwise sizes the box array and writes each box by index.
            /// </summary>
            public void SetBoxArray(IList<AvlNet.Box3D> boxes)
            {
                if(boxes == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_3DBoxArray, boxes.Count);
                for (int i = 0; i < boxes.Count; i++)
                    SetBoxArrayItem(i, boxes[i]);
            }

            /// <summary>
            /// A line given by a point (x, y, z) and a direction (dx, dy, dz).
            /// </summary>
            public void SetLine(float x, float y, float z, float dx, float dy, float dz)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_3DLine);
                parent.dx.SetLine3DPrimitive(primitiveId, x, y, z, dx, dy, dz);
                parent.Invalidate();
            }

            /// <summary>
            /// Maps X, Y, Z of the line to the point and DeltaX, DeltaY, DeltaZ to the direction.
            /// </summary>
            public void SetLine(AvlNet.Line3D line)
            {
                SetLine(line.X, line.Y, line.Z, line.DeltaX, line.DeltaY, line.DeltaZ);
            }

            /// <summary>
            /// Throws while no slot exists; size the array first.
            /// </summary>
            public void SetLineArrayItem(int index, float x, float y, float z, float dx, float dy, float dz)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetLine3DArrayPrimitiveItem(primitiveId, index, x, y, z, dx, dy, dz);
                parent.Invalidate();
            }

            public void SetLineArrayItem(int index, AvlNet.Line3D line)
            {
                SetLineArrayItem(index, line.X, line.Y, line.Z, line.DeltaX, line.DeltaY, line.DeltaZ);
            }

            /// <summary>
            /// Null clears the slot; otherwise sizes the line array and writes each line by index.
            /// </summary>
            public void SetLineArray(IList<AvlNet.Line3D> lines)
            {
                if (lines == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_3DLineArray, lines.Count);
                for (int i = 0; i < lines.Count; i++)
                    SetLineArrayItem(i, lines[i]);
            }

            /// <summary>
            /// Passes the point buffer, its Size and whether the path is closed, allocating a path
            /// slot on first use.
            /// </summary>
            public unsafe void SetPath(void* data, int size, bool closed)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_2DPath);
                parent.dx.SetPath2DPrimitive(primitiveId, data, size, closed);
                parent.Invalidate();
            }

            public unsafe void SetPath(IntPtr data, int size, bool closed)
            {
                SetPath(data.ToPointer(), size, closed);
            }

            public void SetPath(AvlNet.Path path)
            {
                SetPath(path.Data, path.Size, path.Closed);
            }

            /// <summary>
            /// Throws while no slot exists; size the array first.
            /// </summary>
            public unsafe void SetPathArrayItem(int index, void* data, int size, bool closed)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetPath2DArrayPrimitiveItem(primitiveId, index, data, size, closed);
                parent.Invalidate();
            }

            public unsafe void SetPathArrayItem(int index, IntPtr data, int size, bool closed)
            {
                SetPathArrayItem(index, data.ToPointer(), size, closed);
            }

            public void SetPathArrayItem(int index, AvlNet.Path path)
            {
                SetPathArrayItem(index, path.Data, path.Size, path.Closed);
            }

            /// <summary>
            /// Null clears the slot; otherwise sizes the path array and writes each path by index.
            /// </summary>
            public void SetPathArray(IList<AvlNet.Path> paths)
            {
                if (paths == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_2DPathArray, paths.Count);
                for (int i = 0; i < paths.Count; i++)
                    SetPathArrayItem(i, paths[i]);
            }

           
            /// <summary>
            /// Region data with the frame width and height it belongs to; the size is taken as
            /// given.
            /// </summary>
            public unsafe void SetRegion(void* data, int size, int width, int height)
            {
                if (primitiveId < 0)
                    InitPrimitive(View3D.Primitive3DType.View3DPrimitive_2DRegion);
                parent.dx.SetRegion2DPrimitive(primitiveId, data, size, width, height);
                parent.Invalidate();
            }

            /// <summary>
            /// Passes region.Size * 6 as the size, so a region with Size 1000 is sent with 6000.
            /// </summary>
            public unsafe void SetRegion(AvlNet.Region region)
            {
                SetRegion(((IntPtr)region.Data).ToPointer(), region.Size*6, region.FrameWidth, region.FrameHeight);
            }

            /// <summary>
            /// Throws while no slot exists; size the array first.
            /// </summary>
            public unsafe void SetRegionArrayItem(int index, void* data, int size, int width, int height)
            {
                if (primitiveId < 0)
                    throw new InvalidOperationException("Primitive not initialized for array.");
                parent.dx.SetRegion2DArrayPrimitiveItem(primitiveId, index, data, size, width, height);
                parent.Invalidate();
            }

            public unsafe void SetRegionArrayItem(int index, AvlNet.Region region)
            {
                SetRegionArrayItem(index, ((IntPtr)region.Data).ToPointer(), region.Size*6, region.FrameWidth, region.FrameHeight);
            }

            /// <summary>
            /// Null clears the slot; otherwise sizes the region array and writes each region by
            /// index with the same Size * 6 rule.
            /// </summary>
            public void SetRegionArray(IList<AvlNet.Region> regions)
            {
                if (regions == null)
                {
                    ResetPrimitive();
                    return;
                }
                SetArrayItemsCount(View3D.Primitive3DType.View3DPrimitive_2DRegionArray, regions.Count);
                for (int i = 0; i < regions.Count; i++)
                    SetRegionArrayItem(i, regions[i]);
            }
        }
        #region Constants

        /// <summary>
        /// Default pose with angles in degrees; the same constants feed the ViewState defaults.
        /// </summary>
        private const float DefaultYaw = 15;
        private const float DefaultPitch = 30;
        private const float DefaultEyePosDist = 400;
        /// <summary>
        /// MinEyePosDist is both the absolute lower distance and the factor on scene size in
        /// ClampDistValue; MaxEyePosDist caps every distance and bounds the translation metadata.
        /// </summary>
        private const float MinEyePosDist = 0.05f;
        private const float MaxEyePosDist = 150000;

        /// <summary>
        /// Data1 to Data8 and Data1Color to Data8Color index slots 0 to 7 directly.
        /// </summary>
        private const int MaxDataItems = 8;

        #endregion

        #region Private members

        /// <summary>
        /// Created in the constructor, bound to the window in OnHandleCreated, cleaned up in
        /// OnHandleDestroyed and disposed in Dispose.
        /// </summary>
        private readonly View3D.DirectX3DView dx;


        /// <summary>
        /// The reference never changes after construction; only its properties are edited.
        /// </summary>
        private readonly ViewState initialViewState;
        private readonly DataItem[] dataItems;

        /// <summary>
        /// Created on the first right click and disposed with the control.
        /// </summary>
        private View3DContextMenu contextMenu;

        #region Orientation and position

        /// <summary>
        /// Yaw and pitch in radians, the eye distance from the center, and the center point.
        /// </summary>
        private float viewYaw;
        private float viewPitch;
        private float viewDist;
        private float viewCenterX;
        private float viewCenterY;
        private float viewCenterZ;

        #endregion

        #region Probe

        /// <summary>
        /// probeActive is the tool switch. delayedProbeHide is set when a press happens while a
        /// probe point is shown and stays set until the pointer moves beyond half the system drag
        /// size, the button is released or capture is lost.
        /// </summary>
        private bool probeActive;
        private bool delayedProbeHide;

        #endregion

        #region User control

        /// <summary>
        /// currentTool is the tool chosen from the menu; mouseToolMode is the tool of the drag in
        /// progress and None otherwise. lastMousePos holds the previous drag position and
        /// probeHideStartPos the press position used for the drag-size test.
        /// </summary>
        private ToolType currentTool = ToolType.Rotate;
        private bool enableMouseMove = true;
        private ToolType mouseToolMode;
        private Point lastMousePos;
        private Point probeHideStartPos;

        #endregion

        #endregion

        /// <summary>
        /// Raised by the ProbeActive setter only when the value actually changes.
        /// </summary>
        [Category("Property Changed")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        public event EventHandler ProbeActiveChanged;
        /// <summary>
        /// Raised from OnMouseUp with the point dx reports under the probe.
        /// </summary>
        [Category("Mouse")]
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Description("Occurs when user left clicks a point with the coordinates probe tool active.")]
        public event Probe3DEventHandler ProbePointClick;

        #region Constructors and initialization

        /// <summary>
        /// Sets styles, creates dx and the eight items, then writes the default camera and display
        /// settings into dx; dx.Init waits for the window handle.
        /// </summary>
        public View3DBox()
        {
            // With UserPaint, AllPaintingInWmPaint and Opaque on and both double-buffer styles
            // off, WinForms paints no background and uses no back buffer, so at run time all
            // pixels come from dx.Draw. Selectable and the mouse styles let the control take focus
            // and receive clicks and double clicks.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, false);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.ContainerControl, false);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.UserMouse, true);
            SetStyle(ControlStyles.StandardClick, true);
            SetStyle(ControlStyles.StandardDoubleClick, true);
            
            dx = new View3D.DirectX3DView();

            //Init properties
            initialViewState = new ViewState();
            dataItems = new DataItem[MaxDataItems];
            // Item i gets entry i modulo the table length; with eight items only the first eight
            // entries are used, and they match the DefaultValue attributes of Data1Color to
            // Data8Color.
            uint[] dataItemColors = { 0xff18a8fe, 0xffff8b17, 0xff00bb2f, 0xffc26af2, 0xff8affff, 0xffff5e5e, 0xfff2d60d, 0xff4e28ff, 0xffc7833f, 0xff66ffa7, 0xff910f0f, 0xfffe00ff, 0xff00bfa8 };
            contextMenu = null;
            for (int i = 0; i < MaxDataItems; i++)
                dataItems[i] = new DataItem(this, dataItemColors[i % dataItemColors.Length]);

            // Degrees to radians: the default 15 degrees gives about 0.2618 and 30 degrees about
            // 0.5236.
            viewYaw = (float)(initialViewState.RotationYaw * Math.PI / 180);
            viewPitch = (float)(initialViewState.RotationPitch * Math.PI / 180);
            viewDist = initialViewState.Distance;
            viewCenterX = initialViewState.TranslationX;
            viewCenterY = initialViewState.TranslationY;
            viewCenterZ = initialViewState.TranslationZ;
            // These writes happen before any handle exists; OnHandleCreated repeats them after
            // dx.Init with the InitialViewState values current at that time.
            dx.SetViewEyePos(viewYaw, viewPitch, viewDist);
            dx.SetViewTranslation(viewCenterX, viewCenterY, viewCenterZ);
            // These settings match the DefaultValue attributes of EnableAntiAliasing,
            // ShowBoundingBoxes, WorldOrientation, GridMode, ScaleColoringMode and PointsSize, so
            // the designer persists only changed values.
            dx.AntialiasingEnabled = true;
            dx.ShowBoundingBoxes = false;
            dx.OrientationMode = View3D.View3DWorldOrientation.View3DWorldOrientation_RightHanded_ZUp;
            dx.GridMode = View3D.View3DGridDisplayMode.View3DGridDisplay_FullGrid;
            dx.PointsColoringMode = View3D.View3DColoringMode.View3DColorMode_Constant;
            dx.PointDisplaySize = 2.0f;
        }

        /// <summary>
        /// base.Dispose destroys the window handle if one exists, so OnHandleDestroyed calls
        /// dx.Cleanup before dx.Dispose runs here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The menu exists only if the user ever right-clicked, hence the null check.
                if (contextMenu != null)
                {
                    contextMenu.Dispose();
                    contextMenu = null;
                }
                dx.Dispose();
            }
        }

        /// <summary>
        /// 240 by 240 pixels when the control is placed without an explicit size.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                return new System.Drawing.Size(240, 240);
            }
        }

        /// <summary>
        /// Binds dx to the new window and reapplies the camera, which picks up InitialViewState
        /// values the designer assigned after the constructor ran.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // In design mode dx is never initialized, and OnPaint draws the GDI+ placeholder
            // instead.
            if(!DesignMode)
            {
                dx.Init(this.Handle);

                viewYaw = (float)(initialViewState.RotationYaw * Math.PI / 180);
                viewPitch = (float)(initialViewState.RotationPitch * Math.PI / 180);
                viewDist = initialViewState.Distance;
                viewCenterX = initialViewState.TranslationX;
                viewCenterY = initialViewState.TranslationY;
                viewCenterZ = initialViewState.TranslationZ;
                dx.SetViewEyePos(viewYaw, viewPitch, viewDist);
                dx.SetViewTranslation(viewCenterX, viewCenterY, viewCenterZ);
            }
        }

        /// <summary>
        /// Releases dx's per-window state before the base class finishes destroying the handle.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            dx.Cleanup();
            base.OnHandleDestroyed(e);
        }

        #endregion

        #region 3D view internal

        /// <summary>
        /// Called only by DataItem.InitPrimitive, so data can be assigned before the control is
        /// shown: creating the handle here runs OnHandleCreated first.
        /// </summary>
        private int AddPrimitive(View3D.Primitive3DType type)
        {
            if (!IsHandleCreated)
                CreateHandle();
            return dx.AddPrimitive(type);
        }

        #endregion

        #region Graphics

        /// <summary>
        /// Passes the full Size, not ClientSize, to dx before the base raises SizeChanged;
        /// ResizeRedraw then causes the repaint.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            dx.SetWindowSize(this.Size.Width, this.Size.Height);
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Designer-only placeholder: a near-black background and three axis arrows near the lower
        /// left corner that follow the WorldOrientation setting.
        /// </summary>
        private void DrawDesignIcon(Graphics g)
        {
            Size clientSize = this.ClientSize;
            if (clientSize.Width < 1 || clientSize.Height < 1)
                return;
            
            using (var bkBrush = new SolidBrush(Color.FromArgb(unchecked((int)0xff101010))))
                g.FillRectangle(bkBrush, this.ClientRectangle);
            // Controls under 5 pixels in either direction get only the background.
            if (clientSize.Width < 5 || clientSize.Height < 5)
                return;
            
            // For a 240 by 240 control iconDimClient is 60, max2DPadding 20 and max3DPadding 240 -
            // 24 = 216; below 60 pixels the minimum of 15 applies.
            int iconDimClient = Math.Max(15, Math.Min(clientSize.Width, clientSize.Height) / 4);
            int iconDim = iconDimClient;
            int max2DPadding = iconDimClient / 3;
            int max3DPadding = clientSize.Height - iconDimClient*2/5;
            // In LeftHanded_ZUp and RightHanded_YUp the red arrow is mirrored: iconDim becomes
            // negative and the origin moves right by iconDimClient, to x 80 instead of 20 at 240
            // pixels, so the arrow stays inside.
            if (dx.OrientationMode == View3D.View3DWorldOrientation.View3DWorldOrientation_LeftHanded_ZUp ||
                dx.OrientationMode == View3D.View3DWorldOrientation.View3DWorldOrientation_RightHanded_YUp)
            {
                max2DPadding += iconDimClient;
                iconDim = -iconDimClient;
            }
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            using (Pen p = new Pen(Color.Red))
            {
                p.Width = 1.0f;
                p.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                // Red arrow, nearly horizontal, dropping iconDimClient / 8 pixels along its
                // length.
                g.DrawLine(p,
                    max2DPadding,
                    max3DPadding,
                    max2DPadding + iconDim,
                    max3DPadding + iconDimClient / 8);
                Color dim2Color, dim3Color;
                // In the two YUp modes the vertical arrow is green and the diagonal one blue;
                // otherwise the reverse.
                if (dx.OrientationMode == View3D.View3DWorldOrientation.View3DWorldOrientation_LeftHanded_YUp ||
                    dx.OrientationMode == View3D.View3DWorldOrientation.View3DWorldOrientation_RightHanded_YUp)
                {
                    dim3Color = Color.Blue;
                    dim2Color = Color.Green;
                }
                else
                {
                    dim3Color = Color.Green;
                    dim2Color = Color.Blue;
                }
                p.Color = dim3Color;
                // Diagonal arrow going 3/5 of iconDim across and 3/5 of iconDimClient up, ending
                // at (56, 180) for 240 pixels in the default orientation.
                g.DrawLine(p,
                    max2DPadding,
                    max3DPadding,
                    max2DPadding + iconDim*3/5,
                    max3DPadding - iconDimClient*3/5);
                p.Color = dim2Color;
                // Vertical arrow a full iconDimClient up, ending at (20, 156) for 240 pixels in
                // the default orientation.
                g.DrawLine(p,
                    max2DPadding,
                    max3DPadding,
                    max2DPadding,
                    max3DPadding - iconDimClient);
            }
        }

        /// <summary>
        /// Skips painting when hidden or when either client dimension is 1 pixel or less; otherwise
        /// either the design icon or dx.Draw, with no GDI+ drawing at run time.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Visible || ClientSize.Width <= 1 || ClientSize.Height <= 1)
                return;
            if (DesignMode)
            {
                DrawDesignIcon(e.Graphics);
                return;
            }
            dx.Draw();
        }

        #endregion

        #region User control

        /// <summary>
        /// Invalidates only when dx.HideProbe reports a change, so repeated calls with no probe
        /// shown trigger no repaint.
        /// </summary>
        private void HideProbe()
        {
            if(dx.HideProbe())
                base.Invalidate();
        }

        /// <summary>
        /// None is ignored, so currentTool always names one of the three navigation tools.
        /// </summary>
        private void SetToolMode(ToolType tool)
        {
            if (tool != ToolType.Rotate && tool != ToolType.Pan && tool != ToolType.Zoom)
                return;
            currentTool = tool;
            UpdateCursor();
        }

        /// <summary>
        /// During a drag the cursor follows mouseToolMode. When idle it previews what a left drag
        /// would do: SizeAll for Pan, and for Rotate outside perspective projection because
        /// OnMouseDown turns that into a pan; SizeNS for Zoom; Arrow when navigation is off or when
        /// rotating in perspective.
        /// </summary>
        private void UpdateCursor()
        {
            Cursor entCursor;
            switch (mouseToolMode)
            {
                case ToolType.Rotate:
                    entCursor = Cursors.Arrow;
                    break;
                case ToolType.Pan:
                    entCursor = Cursors.SizeAll;
                    break;
                case ToolType.Zoom:
                    entCursor = Cursors.SizeNS;
                    break;
                default:
                    if (enableMouseMove && (currentTool == ToolType.Pan ||
                        (currentTool == ToolType.Rotate && dx.ViewProjectionMode != View3D.View3DProjectionMode.View3DProjection_Perspective)))
                        entCursor = Cursors.SizeAll;
                    else if(enableMouseMove && currentTool == ToolType.Zoom)
                        entCursor = Cursors.SizeNS;
                    else
                        entCursor = Cursors.Arrow;
                    break;
            }

            // Assigning only on change avoids resetting the cursor on every call.
            if (this.Cursor != entCursor)
                this.Cursor = entCursor;
        }

        /// <summary>
        /// Wraps an angle into [0, 2π): for -0.1, Floor(-0.1 / 6.2832) is -1, giving about 6.1832,
        /// and 7.0 becomes about 0.7168.
        /// </summary>
        private float CropAngle(float a)
        {
            return (float)(a - Math.Floor(a / (Math.PI*2.0)) * (Math.PI*2.0));
        }

        /// <summary>
        /// Limits the eye distance to a range tied to scene size: at most 20 times the size and
        /// never above 150000, at least 0.05 times the size and never below 0.05. With scene size
        /// 100 the range is 5 to 2000, so 3000 becomes 2000 and 1 becomes 5.
        /// </summary>
        private float ClampDistValue(float value)
        {
            float sceneSize = dx.GetSceneSize();
            float max = Math.Min(MaxEyePosDist, sceneSize * 20);
            float min = Math.Max(MinEyePosDist, sceneSize * MinEyePosDist);
            if (value > max)
                value = max;
            else if (value < min)
                value = min;
            return value;
        }

        /// <summary>
        /// Turns off the fast mode set for drags and repaints once so the scene is drawn with it
        /// off; does nothing if fast mode is already off.
        /// </summary>
        private void CancelFastMode()
        {
            if (dx.FastMode)
            {
                dx.FastMode = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Chooses the drag tool for this press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press on the scale legend starts no drag.
            if(dx.GetScaleLegendRect().Contains(e.Location))
            {
                mouseToolMode = ToolType.None;
            }
            else if (e.Button == MouseButtons.Left && mouseToolMode == ToolType.None && enableMouseMove)
            {
                mouseToolMode = currentTool;
                // Outside perspective projection a left press with Rotate pans instead, the same
                // rule UpdateCursor shows.
                if (mouseToolMode == ToolType.Rotate && dx.ViewProjectionMode != View3D.View3DProjectionMode.View3DProjection_Perspective)
                    mouseToolMode = ToolType.Pan;
            }
            else if (e.Button == MouseButtons.Middle && mouseToolMode == ToolType.None && enableMouseMove)
            {
                // A middle press always pans, whatever tool is chosen.
                mouseToolMode = ToolType.Pan;
            }
            else
            {
                // Any other button, a second press while a drag runs, or disabled navigation ends
                // up here, which also ends a running drag.
                mouseToolMode = ToolType.None;
            }
            // FastMode stays on for the whole drag and is cancelled on mouse up, on capture loss
            // or by a press that starts no drag.
            if (mouseToolMode != ToolType.None)
                dx.FastMode = true;
            else
                CancelFastMode();

            // If a probe point is shown, hiding is postponed so a press and release without
            // movement can report it in OnMouseUp; with no point the probe is hidden at once.
            if (probeActive)
            {
                if(dx.GetProbePoint().HasValue)
                {
                    delayedProbeHide = true;
                    probeHideStartPos = e.Location;
                }
                else
                {
                    HideProbe();
                }
            }

            UpdateCursor();

            // Drag deltas in OnMouseMove are measured from this position.
            lastMousePos = e.Location;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// ProbePointClick fires only for a left release while delayedProbeHide is still set,
        /// meaning the pointer stayed within half the drag size since the press, and only if dx
        /// still has a probe point.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if(probeActive && delayedProbeHide && e.Button == MouseButtons.Left && ProbePointClick != null)
            {
                View3D.Point3D? point = dx.GetProbePoint();
                if(point.HasValue)
                    ProbePointClick(this, new Probe3DEventArgs(point.Value));
            }

            // Any release then ends the drag, the postponed hide and fast mode.
            mouseToolMode = ToolType.None;
            delayedProbeHide = false;
            UpdateCursor();

            CancelFastMode();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Losing capture without a normal release ends the drag as OnMouseUp does, but raises no
        /// ProbePointClick.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (!Capture)
            {
                mouseToolMode = ToolType.None;
                delayedProbeHide = false;
                UpdateCursor();
                CancelFastMode();
            }
            base.OnMouseCaptureChanged(e);
        }

        /// <summary>
        /// Leaving the control hides the probe and drops a postponed hide, so no probe stays drawn
        /// at the border.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (probeActive)
            {
                delayedProbeHide = false;
                HideProbe();
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// During a captured drag the mouse moves the camera; otherwise, with the probe tool on, it
        /// moves the probe to the cursor.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if(mouseToolMode != ToolType.None && Capture && enableMouseMove)
            {
                    
                if(delayedProbeHide)
                {
                    // With a DragSize of 4 by 4 the probe survives moves of up to 2 pixels on each
                    // axis; beyond that it is hidden and navigation starts.
                    Size dragSize = SystemInformation.DragSize;
                    if(Math.Abs(e.X - probeHideStartPos.X) > (dragSize.Width/2) ||
                        Math.Abs(e.Y - probeHideStartPos.Y) > (dragSize.Height/2))
                    {
                        delayedProbeHide = false;
                        HideProbe();
                    }
                }
                // lastMousePos is not updated while hiding is postponed, so the first navigation
                // step afterwards covers the full distance from the press.
                if (!delayedProbeHide)
                {
                    int dX, dY;
                    dX = e.X - lastMousePos.X;
                    dY = e.Y - lastMousePos.Y;

                    // Holding Ctrl slows every tool to a quarter; the factor is then divided by
                    // DpiHelper.RelativeDPI.
                    float speedMult = (Control.ModifierKeys & Keys.Control) != 0 ? 0.25f : 1f;
                    speedMult /= DpiHelper.RelativeDPI;
                    if (mouseToolMode == ToolType.Rotate)
                    {
                        // Moving 10 pixels right at full speed lowers yaw by 0.075 rad before
                        // wrapping, and moving 10 pixels down raises pitch by 0.05 rad, held
                        // within ±π/2.
                        viewYaw = CropAngle(viewYaw - dX * 0.0075f * speedMult);
                        viewPitch = Math.Max(-(float)(Math.PI / 2), Math.Min((float)(Math.PI / 2), viewPitch + dY * 0.005f * speedMult));
                        dx.SetViewEyePos(viewYaw, viewPitch, viewDist);
                    }
                    else if (mouseToolMode == ToolType.Pan)
                    {
                        // The pan step per pixel grows with the distance: one unit per pixel at
                        // distance 400 and 0.5 at 200. The screen offset (-dX, dY, 0) is rotated
                        // into world axes by dx.ApplyViewRotation before it is added to the
                        // center.
                        float moveDist = viewDist / DefaultEyePosDist * speedMult;
                        float dXUnscaled = dX * -moveDist;
                        float dYUnscaled = dY * moveDist;
                        float dZUnscaled = 0;
                        dx.ApplyViewRotation(ref dXUnscaled, ref dYUnscaled, ref dZUnscaled);
                        viewCenterX += dXUnscaled;
                        viewCenterY += dYUnscaled;
                        viewCenterZ += dZUnscaled;
                        dx.SetViewTranslation(viewCenterX, viewCenterY, viewCenterZ);
                    }
                    else if(mouseToolMode == ToolType.Zoom)
                    {
                        // Moving 10 pixels down gives deltaZoom 0.3 and multiplies the distance by
                        // 1.2^0.3, about 1.056; moving up shrinks it. The result then goes through
                        // ClampDistValue.
                        double deltaZoom = dY * speedMult * 0.03;
                        viewDist = ClampDistValue((float)(viewDist * Math.Pow(1.2, deltaZoom)));
                        dx.SetViewEyePos(viewYaw, viewPitch, viewDist);

                    }

                    // Updating the reference point after each step keeps the deltas incremental.
                    lastMousePos = e.Location;
                    Invalidate();
                }
            }
            else if(probeActive)
            {
                // The probe follows the cursor only inside the client area and outside the scale
                // legend; elsewhere it is hidden.
                if(ClientRectangle.Contains(e.Location) && !dx.GetScaleLegendRect().Contains(e.Location))
                {
                    // After a press near a probe point, small moves within half the drag size keep
                    // the probe where it was so a click can still report it.
                    if(delayedProbeHide)
                    {
                        Size dragSize = SystemInformation.DragSize;
                        if (Math.Abs(e.X - probeHideStartPos.X) <= (dragSize.Width / 2) &&
                            Math.Abs(e.Y - probeHideStartPos.Y) <= (dragSize.Height / 2))
                        {
                            return;
                        }
                        else
                        {
                            delayedProbeHide = false;
                        }
                    }
                    dx.SetProbe(e.X, e.Y);
                    Invalidate();
                }
                else
                {
                    delayedProbeHide = false;
                    HideProbe();
                }
            }

            
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Only the sign of Delta is used, so each event is one step: a negative Delta multiplies
        /// the distance by 1.2 and a positive one divides by it, or 1.05 with Ctrl. From 400 one
        /// step gives 480 or about 333.3, then ClampDistValue applies.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!enableMouseMove)
                return;

            float mult = ((Control.ModifierKeys & Keys.Control) != 0) ? 1.05f : 1.2f;
            viewDist = ClampDistValue(e.Delta < 0 ? viewDist*mult : viewDist/mult);
            dx.SetViewEyePos(viewYaw, viewPitch, viewDist);
            Invalidate();

        }

        /// <summary>
        /// A right click with navigation on hides the probe and opens the menu at the cursor; the
        /// base handler, and with it the MouseClick event, is skipped for that click.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Right && enableMouseMove)
            {
                HideProbe();
                
                // Built on first use and kept, so later clicks reuse the same menu.
                if (contextMenu == null)
                    contextMenu = new View3DContextMenu(this);
                contextMenu.Show(this, e.Location);
            }
            else
            {
                base.OnMouseClick(e);
            }
        }

        /// <summary>
        /// A middle double click, or a left one with the Pan tool, recenters on InitialViewState's
        /// translation while yaw, pitch and distance stay; other double clicks go to the base
        /// handler.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (enableMouseMove && (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && currentTool == ToolType.Pan)))
            {
                viewCenterX = initialViewState.TranslationX;
                viewCenterY = initialViewState.TranslationY;
                viewCenterZ = initialViewState.TranslationZ;
                dx.SetViewTranslation(viewCenterX, viewCenterY, viewCenterZ);
                Invalidate();
            }
            else
            {
                base.OnMouseDoubleClick(e);
            }
        }


        /// <summary>
        /// Menu with the three navigation tools, a probe toggle and a view reset; every action
        /// calls back into the owning control.
        /// </summary>
        private class View3DContextMenu : ContextMenuStrip
        {
            private View3DBox parent;
            private ToolStripMenuItem rotateToolMenuItem;
            private ToolStripMenuItem panMenuItem;
            private ToolStripMenuItem zoomMenuItem;
            private ToolStripMenuItem probeMenuItem;

            public View3DContextMenu(View3DBox parent)
            {
                this.parent = parent;

                rotateToolMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("View3D.RotateTool"), null, new EventHandler(RotateTool_Click));
                panMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("View3D.PanTool"), null, new EventHandler(PanTool_Click));
                zoomMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("View3D.ZoomTool"), null, new EventHandler(ZoomTool_Click));
                probeMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("View3D.ProbeTool"), null, new EventHandler(ProbeTool_Click));
                ToolStripMenuItem resViewMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("View3D.ResetView"), null, new EventHandler(ResetTool_Click));
                
                Items.Add(rotateToolMenuItem);
                Items.Add(panMenuItem);
                Items.Add(zoomMenuItem);
                Items.Add(new ToolStripSeparator());
                Items.Add(probeMenuItem); 
                Items.Add(new ToolStripSeparator());
                Items.Add(resViewMenuItem);
            }

            /// <summary>
            /// Refreshes check marks from the control each time the menu opens, so changes made
            /// through properties show up.
            /// </summary>
            protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
            {
                rotateToolMenuItem.Checked = parent.currentTool == ToolType.Rotate;
                // Rotate is disabled outside perspective projection, matching the ProjectionMode
                // setter that swaps Rotate for Pan there.
                rotateToolMenuItem.Enabled = parent.ProjectionMode == View3D.View3DProjectionMode.View3DProjection_Perspective;
                panMenuItem.Checked = parent.currentTool == ToolType.Pan;
                zoomMenuItem.Checked = parent.currentTool == ToolType.Zoom;
                probeMenuItem.Checked = parent.ProbeActive;

                base.OnOpening(e);
            }

            private void RotateTool_Click(object sender, EventArgs e)
            {
                parent.SetToolMode(ToolType.Rotate);
            }

            private void PanTool_Click(object sender, EventArgs e)
            {
                parent.SetToolMode(ToolType.Pan);
            }

            private void ZoomTool_Click(object sender, EventArgs e)
            {
                parent.SetToolMode(ToolType.Zoom);
            }

            /// <summary>
            /// Goes through the ProbeActive property, so the probe is hidden and ProbeActiveChanged
            /// is raised.
            /// </summary>
            private void ProbeTool_Click(object sender, EventArgs e)
            {
                parent.ProbeActive = !parent.ProbeActive;
            }

            private void ResetTool_Click(object sender, EventArgs e)
            {
                parent.ResetView();
            }
        }

        /// <summary>
        /// None marks no drag in progress and is never stored in currentTool.
        /// </summary>
        enum ToolType
        {
            None,
            Rotate,
            Pan,
            Zoom
        };
        
        #endregion
        
        /// <summary>
        /// Restores the full pose from InitialViewState, converting degrees to radians, and
        /// repaints; unlike SetAutoViewState it ignores the scene content.
        /// </summary>
        public void ResetView()
        {
            viewYaw = (float)(initialViewState.RotationYaw * Math.PI / 180);
            viewPitch = (float)(initialViewState.RotationPitch * Math.PI / 180);
            viewDist = initialViewState.Distance;
            viewCenterX = initialViewState.TranslationX;
            viewCenterY = initialViewState.TranslationY;
            viewCenterZ = initialViewState.TranslationZ;

            dx.SetViewEyePos(viewYaw, viewPitch, viewDist);
            dx.SetViewTranslation(viewCenterX, viewCenterY, viewCenterZ);
            Invalidate();
        }

        /// <summary>
        /// Keeps the initial angles but lets dx choose the center and distance for the current
        /// scene.
        /// </summary>
        public void SetAutoViewState()
        {
            viewYaw = (float)(initialViewState.RotationYaw * Math.PI / 180);
            viewPitch = (float)(initialViewState.RotationPitch * Math.PI / 180);
            dx.GetAutoViewPos(ref viewCenterX, ref viewCenterY, ref viewCenterZ, ref viewDist);
            
            // A distance under 0.001 falls back to InitialViewState.Distance; otherwise it is
            // clamped to the fixed 0.05 to 150000 range, not the scene-based one of
            // ClampDistValue. For example 0.0005 becomes the initial distance and 0.02 becomes
            // 0.05.
            if(viewDist < 0.001f)
                viewDist = initialViewState.Distance;
            else if (viewDist < MinEyePosDist)
                viewDist = MinEyePosDist;
            else if (viewDist > MaxEyePosDist)
                viewDist = MaxEyePosDist;
            
            dx.SetViewEyePos(viewYaw, viewPitch, viewDist);
            dx.SetViewTranslation(viewCenterX, viewCenterY, viewCenterZ);
            Invalidate();
        }

        #region Component designer properties

        /// <summary>
        /// Get-only: the designer serializes the contents, so edits change the fields of this one
        /// instance and take effect at the points where the control reads it.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]//To enable it's expansion in designer - no Expanded attribute.
        [Category("Behavior")]
        [LocalizedDescriptionAttribute("View3DBox.InitialViewStateDesc")]
        public ViewState InitialViewState { get { return initialViewState; } }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(WorldOrientationMode.RightHanded_ZUp)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.WorldOrientationDesc")]
        public WorldOrientationMode WorldOrientation
        {
            // Reads and writes through the shared numeric values; the setter compares as ints and
            // repaints only on change, and the design icon follows the new value.
            get { return (WorldOrientationMode)dx.OrientationMode; }
            set
            {
                if((int)dx.OrientationMode != (int)value)
                {
                    dx.OrientationMode = (View3D.View3DWorldOrientation)value;
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(View3D.View3DGridDisplayMode.View3DGridDisplay_FullGrid)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.GridModeDesc")]
        public View3D.View3DGridDisplayMode GridMode
        {
            // Forwards to dx and repaints only when the value changes; the appearance properties
            // below follow the same pattern.
            get { return dx.GridMode; }
            set
            {
                if (dx.GridMode != value)
                {
                    dx.GridMode = value;
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(View3D.View3DColoringMode.View3DColorMode_Constant)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.ScaleColoringModeDesc")]
        public View3D.View3DColoringMode ScaleColoringMode
        {
            get { return dx.PointsColoringMode; }
            set
            {
                if (dx.PointsColoringMode != value)
                {
                    dx.PointsColoringMode = value;
                    Invalidate();
                }
            }
        }


        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(View3D.View3DProjectionMode.View3DProjection_Perspective)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.ProjectionModeDesc")]
        public View3D.View3DProjectionMode ProjectionMode
        {
            // Changing projection also adjusts the chosen tool, because rotation is only offered
            // in perspective mode.
            get { return dx.ViewProjectionMode; }
            set
            {
                if (dx.ViewProjectionMode != value)
                {
                    dx.ViewProjectionMode = value;

                    // Rotate becomes Pan when leaving perspective and Pan becomes Rotate on
                    // entering it; Zoom is kept. The cursor is refreshed because its idle shape
                    // depends on both values.
                    if (currentTool == ToolType.Rotate && value != View3D.View3DProjectionMode.View3DProjection_Perspective)
                        currentTool = ToolType.Pan;
                    else if (currentTool == ToolType.Pan && value == View3D.View3DProjectionMode.View3DProjection_Perspective)
                        currentTool = ToolType.Rotate;
                    UpdateCursor();

                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(2.0f)] 
        [AmrType("Real", Min=0.1, Max=30)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.PointsSizeDesc")]
        public float PointsSize
        {
            get { return dx.PointDisplaySize; }
            set
            {
                // Clamps before comparing, so 45 is stored as 30 and 0 as 0.1.
                value = Math.Max(0.1f, Math.Min(30, value));
                if (dx.PointDisplaySize != value)
                {
                    dx.PointDisplaySize = value;
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(true)]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.EnableAntiAliasingDesc")]
        public bool EnableAntiAliasing
        {
            // Read from and written to dx directly; no copy is kept in the control.
            get { return dx.AntialiasingEnabled; }
            set
            {
                if (dx.AntialiasingEnabled != value)
                {
                    dx.AntialiasingEnabled = value;
                    Invalidate();
                }
            }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(true)]
        [Category("Behavior")]
        [LocalizedDescriptionAttribute("View3DBox.EnableMouseNavigationDesc")]
        public bool EnableMouseNavigation
        {
            // When false, presses start no drag, and the wheel, the right-click menu and the
            // double-click recenter are ignored, while the probe still follows the mouse.
            get { return enableMouseMove; }
            set
            {
                if (enableMouseMove != value)
                {
                    enableMouseMove = value;
                    UpdateCursor();
                }
            }
        }
        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("When set to true activates the point coordinates probe tool and shows point coordinates near the cursor.")]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        public bool ProbeActive
        {
            // Any change hides a shown probe and raises ProbeActiveChanged; turning it on shows
            // nothing until the mouse moves.
            get { return probeActive; }
            set
            {
                if (probeActive != value)
                {
                    probeActive = value;
                    HideProbe();
                    if (ProbeActiveChanged != null)
                        ProbeActiveChanged(this, EventArgs.Empty);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Output)]
        [Description("Returns coordinates of currently probed point when the mouse probe tool is active and visible.")]
        public View3D.Point3D? ProbePoint
        {
            get
            {
                // Read from dx on every access; null when dx reports no probed point.
                return dx.GetProbePoint();
            }
        }
        
        #endregion

        #region Data rendering

        [Browsable(true)]
        [HMIBrowsable(true)]
        [DefaultValue(false)]
        [Category("Appearance")]
        [LocalizedDescriptionAttribute("View3DBox.ShowBoundingBoxesDesc")]
        public bool ShowBoundingBoxes
        {
            // Forwarded to dx; the constructor sets it off to match the DefaultValue attribute.
            get { return dx.ShowBoundingBoxes; }
            set
            {
                if (dx.ShowBoundingBoxes != value)
                {
                    dx.ShowBoundingBoxes = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Each DataN returns the same item for the control's lifetime; with no setter, content
        /// changes go through the item's Set methods.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable=true)]
        [Description("1st primitive to be shown in the scene.")]
        public DataItem Data1 { get { return dataItems[0]; } }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("2nd primitive to be shown in the scene.")]
        public DataItem Data2 { get { return dataItems[1]; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("3rd primitive to be shown in the scene.")]
        public DataItem Data3 { get { return dataItems[2]; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("4th primitive to be shown in the scene.")]
        public DataItem Data4 { get { return dataItems[3]; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("5th primitive to be shown in the scene.")]
        public DataItem Data5 { get { return dataItems[4]; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("6th primitive to be shown in the scene.")]
        public DataItem Data6 { get { return dataItems[5]; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("7th primitive to be shown in the scene.")]
        public DataItem Data7 { get { return dataItems[6]; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Input)]
        [AmrType("View3DData", IsNillable = true)]
        [Description("8th primitive to be shown in the scene.")]
        public DataItem Data8 { get { return dataItems[7]; } }
        #endregion

        #region Data colors

        /// <summary>
        /// Each color property reads and writes its item's color, and its DefaultValue matches the
        /// matching entry of the constructor's color table, so only changed colors are persisted.
        /// </summary>
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#18a8fe")]
        [Description("Display color of the 1st primitive.")]
        public Color Data1Color
        {
            get { return dataItems[0].Color; }
            set { dataItems[0].Color = value; }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#ff8b17")]
        [Description("Display color of the 2nd primitive.")]
        public Color Data2Color
        {
            get { return dataItems[1].Color; }
            set { dataItems[1].Color = value; }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#00bb2f")]
        [Description("Display color of the 3rd primitive.")]
        public Color Data3Color
        {
            get { return dataItems[2].Color; }
            set { dataItems[2].Color = value; }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#c26af2")]
        [Description("Display color of the 4th primitive.")]
        public Color Data4Color
        {
            get { return dataItems[3].Color; }
            set { dataItems[3].Color = value; }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#8affff")]
        [Description("Display color of the 5th primitive.")]
        public Color Data5Color
        {
            get { return dataItems[4].Color; }
            set { dataItems[4].Color = value; }
        }
        
        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#ff5e5e")]
        [Description("Display color of the 6th primitive.")]
        public Color Data6Color
        {
            get { return dataItems[5].Color; }
            set { dataItems[5].Color = value; }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#f2d60d")]
        [Description("Display color of the 7th primitive.")]
        public Color Data7Color
        {
            get { return dataItems[6].Color; }
            set { dataItems[6].Color = value; }
        }

        [Browsable(true)]
        [HMIBrowsable(true)]
        [Category("Data")]
        [DefaultValue(typeof(Color), "#4e28ff")]
        [Description("Display color of the 8th primitive.")]
        public Color Data8Color
        {
            get { return dataItems[7].Color; }
            set { dataItems[7].Color = value; }
        }

        #endregion

        #region Component designer ignored properties

        /// <summary>
        /// These inherited properties are not used by OnPaint, so they are hidden from the property
        /// grid, code completion and designer serialization while still passing through to Control.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
            set { base.BackgroundImageLayout = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get { return base.Font; }
            set { base.Font = value; }
        }

        #endregion
    }
}
