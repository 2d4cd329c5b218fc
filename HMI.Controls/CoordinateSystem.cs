/*
 * Holds a 2D coordinate frame as translation, rotation angle and scale, with value equality and
 * implicit conversion to and from AvlNet.CoordinateSystem2D. The two conversions map Translation
 * to the library's Origin and copy angle and scale unchanged, so a value survives a round trip.
 */
using System.Drawing;

namespace HMI.Controls
{
    public struct CoordinateSystem
    {
        /// <summary>
        /// Scale is 1 here, whereas default(CoordinateSystem) would have Scale 0.
        /// </summary>
        public static readonly CoordinateSystem Default = new CoordinateSystem(PointF.Empty, 0, 1);

        public PointF Translation;
        public float RotationAngle;
        public float Scale;

        public CoordinateSystem(PointF translation, float rotationAngle, float scale)
        {
            Translation = translation;
            RotationAngle = rotationAngle;
            Scale = scale;
        }

        public bool Equals(CoordinateSystem other)
        {
            // All three fields are compared exactly, with no tolerance, so values that differ only
            // by float rounding are unequal.
            return Translation == other.Translation && RotationAngle == other.RotationAngle && Scale == other.Scale;
        }
        public override bool Equals(object obj)
        {
            if (!(obj is CoordinateSystem))
            {
                return false;
            }

            // The type check above means this unboxing cast cannot throw, and null returns false.
            return Equals((CoordinateSystem)obj);
        }
        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so equal angle and scale hashes do not cancel
            // each other as a plain XOR would.
            return Translation.GetHashCode() ^ RotationAngle.GetHashCode() * 11 ^ Scale.GetHashCode() * 37;
        }

        public static bool operator ==(CoordinateSystem a, CoordinateSystem b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(CoordinateSystem a, CoordinateSystem b)
        {
            return !a.Equals(b);
        }

        public static implicit operator AvlNet.CoordinateSystem2D(CoordinateSystem coord)
        {
            return new AvlNet.CoordinateSystem2D(coord.Translation.X, coord.Translation.Y, coord.RotationAngle, coord.Scale);
        }
        public static implicit operator CoordinateSystem(AvlNet.CoordinateSystem2D coord)
        {
            return new CoordinateSystem(new PointF(coord.Origin.X, coord.Origin.Y), coord.Angle, coord.Scale);
        }
    }
}
