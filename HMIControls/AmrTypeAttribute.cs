/*
 * Ties a property or method to an AMR type registered by name in Amr.Type.Env, optionally narrowed
 * by a numeric range and made nillable. GetAmrType resolves the name and applies Min/Max through
 * ApplyRangeToType only when at least one bound was assigned. It then wraps the result in a
 * ConditionalType if IsNillable is set. The Min and Max setters raise HasMin/HasMax, so a bound
 * takes effect only once it is assigned explicitly.
 */
using System;

namespace HMI
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class AmrTypeAttribute : Attribute
    {
        private String value;
        private bool isNillable;
        private bool hasMin;
        private bool hasMax;
        private double min;
        private double max;

        public AmrTypeAttribute(String TypeName)
        {
            value = TypeName;
            isNillable = false;
            hasMin = false;
            hasMax = false;
            // These defaults only surface through the Min/Max getters; ApplyRangeToType uses each
            // numeric kind's own limits while the matching has-flag is false.
            min = Double.MinValue;
            max = Double.MaxValue;
        }

        public string Name => value;
        public double Max { get { return max; } set { max = value; hasMax = true; } }
        public bool HasMax => hasMax;
        public double Min { get { return min; } set { min = value; hasMin = true; } }
        public bool HasMin => hasMin;
        public bool IsNillable { get { return isNillable; } set { isNillable = value; } }

        /// <summary>
        /// Builds from the root type: Conditional and Optional wrappers are recreated around a
        /// recursively ranged item type, numeric kinds get new bounds, and any other kind is
        /// returned unchanged.
        /// </summary>
        private Amr.Type ApplyRangeToType(Amr.Type type)
        {
            if (type.GetRootType().Kind == Amr.TypeKind.Conditional)
            {
                return new Amr.ConditionalType(ApplyRangeToType(type.GetRootType().asConditionalType().ItemType));
            }
            if (type.GetRootType().Kind == Amr.TypeKind.Optional)
            {
                return new Amr.OptionalType(ApplyRangeToType(type.GetRootType().asOptionalType().ItemType));
            }
            switch (type.GetRootType().Kind)
            {
                // Bounds are cast to the target kind, so Min = 2.7 on an Int type truncates to 2.
                case Amr.TypeKind.Int: return new Amr.IntType(hasMin ? (int)min : System.Int32.MinValue, hasMax ? (int)max : System.Int32.MaxValue);
                case Amr.TypeKind.Float: return new Amr.FloatType(hasMin ? (float)min : System.Single.NegativeInfinity, hasMax ? (float)max : System.Single.PositiveInfinity);
                case Amr.TypeKind.Long: return new Amr.LongType(hasMin ? (long)min : System.Int64.MinValue, hasMax ? (long)max : System.Int64.MaxValue);
                case Amr.TypeKind.Double: return new Amr.DoubleType(hasMin ? min : System.Double.NegativeInfinity, hasMax ? max : System.Double.PositiveInfinity);
            }
            return type;
        }

        public Amr.Type GetAmrType()
        {
            if (!Amr.Type.Env.HasType(value))
            {
                return null;
            }
            Amr.Type associatedType = Amr.Type.Env.GetType(value);
            if ((object)associatedType == null)
            {
                return null;
            }
            if (hasMin || hasMax)
            {
                associatedType = ApplyRangeToType(associatedType);
            }
            // An already Conditional or Optional root is left as is; otherwise, for example, a
            // nillable Int becomes ConditionalType(IntType).
            if (isNillable && associatedType.GetRootType().Kind != Amr.TypeKind.Conditional && associatedType.GetRootType().Kind != Amr.TypeKind.Optional)
            {
                associatedType = new Amr.ConditionalType(associatedType);
            }
            return associatedType;
        }
    }
}
