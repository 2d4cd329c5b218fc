// Stand-in for the AvlNet data types of the maker's image-processing library, which cannot be
// had here. Plain data holding only the members the controls read; the classes that own a
// native buffer (Image, Path, Region, Profile, Point3DGrid, Surface) keep it in unmanaged
// memory, as the controls hand their Data pointers on to the renderers.
using System;
using System.Runtime.InteropServices;
using VideoBoxBase;

namespace AvlNet
{
    public struct Point2D
    {
        public float X, Y;
        public Point2D(float x, float y) { X = x; Y = y; }
    }

    public struct Point3D
    {
        public float X, Y, Z;
        public Point3D(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Segment2D
    {
        public Point2D Point1, Point2;
        public Segment2D(Point2D point1, Point2D point2) { Point1 = point1; Point2 = point2; }
    }

    public struct Segment3D
    {
        public Point3D Point1, Point2;
        public Segment3D(Point3D point1, Point3D point2) { Point1 = point1; Point2 = point2; }
    }

    public struct Circle2D
    {
        public Point2D Center;
        public float Radius;
        public Circle2D(Point2D center, float radius) { Center = center; Radius = radius; }
        public float X => Center.X;
        public float Y => Center.Y;
    }

    public struct Arc2D
    {
        public Point2D Center;
        public float Radius, StartAngle, SweepAngle;
        public Arc2D(Point2D center, float radius, float startAngle, float sweepAngle)
        {
            Center = center; Radius = radius; StartAngle = startAngle; SweepAngle = sweepAngle;
        }
    }

    /// <summary>Line a*x + b*y + c = 0.</summary>
    public struct Line2D
    {
        public float A, B, C;
        public Line2D(float a, float b, float c) { A = a; B = b; C = c; }
    }

    public struct Box
    {
        public int X, Y, Width, Height;
        public Box(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }

    /// <summary>Rectangle of the given size turned by Angle degrees about its Origin corner.</summary>
    public struct Rectangle2D
    {
        public Point2D Origin;
        public float Width, Height, Angle;
        public Rectangle2D(Point2D origin, float angle, float width, float height)
        {
            Origin = origin; Angle = angle; Width = width; Height = height;
        }
        public float X => Origin.X;
        public float Y => Origin.Y;
    }

    public struct CoordinateSystem2D
    {
        public Point2D Origin;
        public float Angle, Scale;
        public CoordinateSystem2D(float x, float y, float angle, float scale)
        {
            Origin = new Point2D(x, y); Angle = angle; Scale = scale;
        }
    }

    public enum ShapeRegionMask { Rectangle, Ellipse }

    public struct ShapeRegionDeprecated
    {
        public Rectangle2D Frame;
        public ShapeRegionMask Mask;
        public ShapeRegionDeprecated(Rectangle2D frame, ShapeRegionMask mask) { Frame = frame; Mask = mask; }
    }

    public struct StringLabel
    {
        public Point2D Position;
        public string Text;
        public StringLabel(Point2D position, string text) { Position = position; Text = text; }
    }

    public struct ProfileEdge
    {
        public float Point;
        public ProfileEdge(float point) { Point = point; }
    }

    public struct ProfileRidge
    {
        public float Point;
        public ProfileRidge(float point) { Point = point; }
    }

    public struct ProfileSection
    {
        public float Point1, Point2;
        public ProfileSection(float point1, float point2) { Point1 = point1; Point2 = point2; }
    }

    public struct ProfileStripe
    {
        public float Point1, Point2;
        public ProfileStripe(float point1, float point2) { Point1 = point1; Point2 = point2; }
    }

    public struct Range
    {
        public float Start, Length;
        public Range(float start, float length) { Start = start; Length = length; }
    }

    /// <summary>Plane a*x + b*y + c*z + d = 0.</summary>
    public struct Plane3D
    {
        public float A, B, C, D;
        public Plane3D(float a, float b, float c, float d) { A = a; B = b; C = c; D = d; }
    }

    public struct Circle3D
    {
        public Plane3D Plane;
        public Point3D Center;
        public float Radius;
        public Circle3D(Plane3D plane, Point3D center, float radius) { Plane = plane; Center = center; Radius = radius; }
    }

    public struct Sphere3D
    {
        public Point3D Center;
        public float Radius;
        public Sphere3D(Point3D center, float radius) { Center = center; Radius = radius; }
    }

    public struct Box3D
    {
        public float X, Y, Z, XLength, YLength, ZLength;
        public Box3D(float x, float y, float z, float xLength, float yLength, float zLength)
        {
            X = x; Y = y; Z = z; XLength = xLength; YLength = yLength; ZLength = zLength;
        }
    }

    /// <summary>Line through (X, Y, Z) along (DeltaX, DeltaY, DeltaZ).</summary>
    public struct Line3D
    {
        public float X, Y, Z, DeltaX, DeltaY, DeltaZ;
        public Line3D(float x, float y, float z, float deltaX, float deltaY, float deltaZ)
        {
            X = x; Y = y; Z = z; DeltaX = deltaX; DeltaY = deltaY; DeltaZ = deltaZ;
        }
    }

    /// <summary>Data kept in unmanaged memory, as the maker's library keeps it.</summary>
    public abstract class NativeBuffer : IDisposable
    {
        protected NativeBuffer(int bytes, Array items)
        {
            Data = Marshal.AllocHGlobal(Math.Max(1, bytes));
            var handle = GCHandle.Alloc(items, GCHandleType.Pinned);
            try
            {
                unsafe { Buffer.MemoryCopy(handle.AddrOfPinnedObject().ToPointer(), Data.ToPointer(), bytes, bytes); }
            }
            finally
            {
                handle.Free();
            }
        }

        public IntPtr Data { get; private set; }

        public void Dispose()
        {
            if (Data != IntPtr.Zero)
                Marshal.FreeHGlobal(Data);
            Data = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        ~NativeBuffer()
        {
            Dispose();
        }
    }

    /// <summary>Image of Depth channels of bytes a pixel, rows Pitch bytes apart.</summary>
    public class Image : NativeBuffer
    {
        public Image(int width, int height, int depth, byte[] pixels) : base(width * height * depth, pixels)
        {
            Width = width; Height = height; Depth = depth; Pitch = width * depth;
        }
        public int Width { get; }
        public int Height { get; }
        public int Depth { get; }
        public int Pitch { get; }
        public ImagePixelType Type => ImagePixelType.UInt8;
    }

    public class Path : NativeBuffer
    {
        public Path(Point2D[] points, bool closed) : base(points.Length * 8, points)
        {
            Size = points.Length; Closed = closed;
        }
        public int Size { get; }
        public bool Closed { get; }
    }

    /// <summary>Point runs (X, Y, Length: three 16-bit values each) within a frame.</summary>
    public class Region : NativeBuffer
    {
        public Region(int frameWidth, int frameHeight, short[] runs) : base(runs.Length * 2, runs)
        {
            FrameWidth = frameWidth; FrameHeight = frameHeight; Size = runs.Length / 3;
        }
        public int FrameWidth { get; }
        public int FrameHeight { get; }
        public int Size { get; }
    }

    public class Profile : NativeBuffer
    {
        public Profile(float[] values, float xOffset, float xScale) : base(values.Length * 4, values)
        {
            Size = values.Length; XOffset = xOffset; XScale = xScale;
        }
        public int Size { get; }
        public float XOffset { get; }
        public float XScale { get; }
    }

    /// <summary>Width x Height grid of points (X, Y, Z floats each).</summary>
    public class Point3DGrid : NativeBuffer
    {
        public Point3DGrid(int width, int height, float[] xyz) : base(width * height * 12, xyz)
        {
            Width = width; Height = height; Size = width * height;
        }
        public int Width { get; }
        public int Height { get; }
        public int Size { get; }
    }

    public enum SurfaceType { Real }

    /// <summary>Height map of floats: Z of pixel (x, y) is ZOffset + value * ZScale, at X/YOffset + x/y * X/YScale.</summary>
    public class Surface : NativeBuffer
    {
        public Surface(int width, int height, float[] values, double xOffset, double xScale, double yOffset, double yScale, double zOffset, double zScale)
            : base(values.Length * 4, values)
        {
            Width = width; Height = height; Pitch = width * 4;
            XOffset = xOffset; XScale = xScale; YOffset = yOffset; YScale = yScale; ZOffset = zOffset; ZScale = zScale;
        }
        public int Width { get; }
        public int Height { get; }
        public int Pitch { get; }
        public SurfaceType Type => SurfaceType.Real;
        public double XOffset { get; }
        public double XScale { get; }
        public double YOffset { get; }
        public double YScale { get; }
        public double ZOffset { get; }
        public double ZScale { get; }
    }
}
