// Stand-in for the host's AMR data type system (namespace Amr), which ships with the
// designer/runtime and cannot be had here. A small working replacement holding only what
// the SDK calls: types with their kind and range, conditional/optional wrappers, data
// carrying its type, and the type environment that knows the host's scalar types by name
// ("Integer", "Real", "Long", "Double"; the unions "Primitive2DData" of 2D primitives and
// "View3DData" of 3D data; a name ending in '?' is Conditional, in '*' Optional).
using System.Collections.Generic;
using System.Globalization;

namespace Amr
{
    public enum TypeKind
    {
        Int,
        Float,
        Long,
        Double,
        Conditional,
        Optional,
        Enumeration,
        Object,
        Union
    }

    public class Type
    {
        private readonly string name;

        public Type(TypeKind kind, string name)
        {
            Kind = kind;
            this.name = name;
        }

        public static TypeEnvironment Env { get; } = new TypeEnvironment();

        public TypeKind Kind { get; }

        public Type GetRootType()
        {
            return this;
        }

        public ConditionalType asConditionalType()
        {
            return this as ConditionalType;
        }

        public OptionalType asOptionalType()
        {
            return this as OptionalType;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class ConditionalType : Type
    {
        public ConditionalType(Type itemType) : base(TypeKind.Conditional, itemType + "?")
        {
            ItemType = itemType;
        }

        public Type ItemType { get; }
    }

    public class OptionalType : Type
    {
        public OptionalType(Type itemType) : base(TypeKind.Optional, itemType + "*")
        {
            ItemType = itemType;
        }

        public Type ItemType { get; }
    }

    /// <summary>A scalar type limited to Min..Max; unlimited bounds are left out of its name.</summary>
    public abstract class RangeType<T> : Type
    {
        protected RangeType(TypeKind kind, string name, T min, T max, T lowest, T highest)
            : base(kind, Describe(name, min, max, lowest, highest))
        {
            Min = min;
            Max = max;
        }

        public T Min { get; }
        public T Max { get; }

        private static string Describe(string name, T min, T max, T lowest, T highest)
        {
            var comparer = EqualityComparer<T>.Default;
            if (comparer.Equals(min, lowest) && comparer.Equals(max, highest))
                return name;
            return string.Format(CultureInfo.InvariantCulture, "{0}<{1}, {2}>", name,
                comparer.Equals(min, lowest) ? "" : (object)min, comparer.Equals(max, highest) ? "" : (object)max);
        }
    }

    public class IntType : RangeType<int>
    {
        public IntType(int min, int max) : base(TypeKind.Int, "Integer", min, max, int.MinValue, int.MaxValue) { }
    }

    public class FloatType : RangeType<float>
    {
        public FloatType(float min, float max) : base(TypeKind.Float, "Real", min, max, float.NegativeInfinity, float.PositiveInfinity) { }
    }

    public class LongType : RangeType<long>
    {
        public LongType(long min, long max) : base(TypeKind.Long, "Long", min, max, long.MinValue, long.MaxValue) { }
    }

    public class DoubleType : RangeType<double>
    {
        public DoubleType(double min, double max) : base(TypeKind.Double, "Double", min, max, double.NegativeInfinity, double.PositiveInfinity) { }
    }

    public class TypeEnvironment
    {
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            { "Integer", new IntType(int.MinValue, int.MaxValue) },
            { "Real", new FloatType(float.NegativeInfinity, float.PositiveInfinity) },
            { "Long", new LongType(long.MinValue, long.MaxValue) },
            { "Double", new DoubleType(double.NegativeInfinity, double.PositiveInfinity) },
            { "Primitive2DData", new Type(TypeKind.Union, "Primitive2DData") },
            { "View3DData", new Type(TypeKind.Union, "View3DData") },
        };

        public bool HasType(string name)
        {
            return GetType(name) != null;
        }

        public Type GetType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            char last = name[name.Length - 1];
            if (last == '?' || last == '*')
            {
                Type item = GetType(name.Substring(0, name.Length - 1));
                if (item == null)
                    return null;
                return last == '?' ? (Type)new ConditionalType(item) : new OptionalType(item);
            }
            Type type;
            return types.TryGetValue(name, out type) ? type : null;
        }
    }

    /// <summary>A value of the host's data; it is named by its kind, typed data by its type.</summary>
    public class Data
    {
        public Data(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public TypeKind TypeKind => Type.Kind;

        public string TypeName => Type.Kind.ToString();
    }
}
