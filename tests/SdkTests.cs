/*
 * Tests the attributes and helpers through which controls describe themselves to a host: port
 * attributes read by reflection, toolbox attributes, AMR type attributes, and converter
 * capabilities and error messages. AMR type attributes turn a type name into an Amr.Type with
 * ranges and nullability applied. IntConverter is a small IAmrConverter whose mode methods decide
 * what CanConvertFrom and CanConvertTo report.
 */
using System;
using System.Reflection;
using Amr;
using Type = System.Type;
using HMI;
using HMI.Controls;
using HMI.Data;
using Xunit;

namespace HMI.Tests
{
    public class PortDescriptionTests
    {
        private static T Attribute<T>(Type control, string member) where T : Attribute
        {
            // Takes the first member with that name and returns its attribute of type T, or null
            // when it has none.
            return control.GetMember(member)[0].GetCustomAttribute<T>();
        }

        [Fact]
        public void HostReadsTheControlsPortsByReflection()
        {
            // OnOffButton.Value is both a visible input and a visible output, and not volatile.
            var value = Attribute<HMIPortPropertyAttribute>(typeof(OnOffButton), "Value");
            Assert.True(value.IsInput && value.IsOutput);
            Assert.False(value.IsInputHidden || value.IsOutputHidden || value.IsVolatile);
            // View2DBox.Data1Color is a hidden input only, with sorting order 12.
            // ProfileBox.Profile is marked as moved to Data1.
            var color = Attribute<HMIPortPropertyAttribute>(typeof(View2DBox), "Data1Color");
            Assert.True(color.IsInput && color.IsInputHidden && !color.IsOutput);
            Assert.Equal(12, color.SortingOrder);
            Assert.Equal("Data1", Attribute<HMIPortMovedAttribute>(typeof(ProfileBox), "Profile").NewPropetyName);
        }

        [Fact]
        public void DirectionFlagsCombine()
        {
            // Combined with Input, HiddenOutput gives an output that is hidden and an input that
            // is not.
            var port = new HMIPortPropertyAttribute(HMIPortDirection.HiddenOutput | HMIPortDirection.Input | HMIPortDirection.Volatile);
            Assert.True(port.IsInput);
            Assert.False(port.IsInputHidden);
            Assert.True(port.IsOutput);
            Assert.True(port.IsOutputHidden);
            Assert.True(port.IsVolatile);
            // With no order given, SortingOrder is int.MaxValue, and None gives no input.
            Assert.Equal(int.MaxValue, port.SortingOrder);
            Assert.False(new HMIPortPropertyAttribute(HMIPortDirection.None).IsInput);
        }

        [Fact]
        public void ToolboxCategoryAndVisibility()
        {
            Assert.Equal("Vision", new HMIToolboxAttribute("Vision").CategoryName);
            // A null category still makes a visible toolbox entry. The bool constructor with false
            // hides the entry and leaves CategoryName empty.
            Assert.True(new HMIToolboxAttribute((string)null).IsVisible);
            var hidden = new HMIToolboxAttribute(false);
            Assert.False(hidden.IsVisible);
            Assert.Equal("", hidden.CategoryName);
        }

        [Fact]
        public void BlankMovedPortNameIsRefused()
        {
            // A whitespace-only new name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new HMIPortMovedAttribute(" "));
        }
    }

    public class AmrTypeTests
    {
        [Fact]
        public void ControlPortTypesComeFromTheHostEnvironment()
        {
            // Each attribute is resolved through the host type environment. MarkerLineWidth
            // becomes an integer type limited to 1..30, ScaleChange a real with lower limit 0.01
            // and no upper one, and Data1 a conditional type whose item is a union.
            var width = (IntType)typeof(SelectingVideoBox).GetProperty("MarkerLineWidth").GetCustomAttribute<AmrTypeAttribute>().GetAmrType();
            Assert.Equal(1, width.Min);
            Assert.Equal(30, width.Max);
            var step = (FloatType)typeof(Knob).GetProperty("ScaleChange").GetCustomAttribute<AmrTypeAttribute>().GetAmrType();
            Assert.Equal(0.01f, step.Min);
            Assert.Equal(float.PositiveInfinity, step.Max);
            var data = typeof(View2DBox).GetProperty("Data1").GetCustomAttribute<AmrTypeAttribute>().GetAmrType().asConditionalType();
            Assert.Equal("Primitive2DData?", data.ToString());
            Assert.Equal(TypeKind.Union, data.ItemType.Kind);
            Assert.Equal("View3DData?", typeof(View3DBox).GetProperty("Data5").GetCustomAttribute<AmrTypeAttribute>().GetAmrType().ToString());
        }

        [Theory]
        [InlineData("Integer", TypeKind.Int, "Integer<-5, 7>")]
        [InlineData("Real", TypeKind.Float, "Real<-5, 7>")]
        [InlineData("Long", TypeKind.Long, "Long<-5, 7>")]
        [InlineData("Double", TypeKind.Double, "Double<-5, 7>")]
        public void RangeAppliesToEachNumericKind(string name, TypeKind kind, string expected)
        {
            // Min and Max apply to whichever numeric kind the name gives, and appear in the type's
            // text form, such as Integer<-5, 7>.
            var type = new AmrTypeAttribute(name) { Min = -5, Max = 7 }.GetAmrType();
            Assert.Equal(kind, type.Kind);
            Assert.Equal(expected, type.ToString());
        }

        [Fact]
        public void RangeAppliesInsideConditionalAndOptional()
        {
            // In a conditional (?) or optional (*) type the range goes to the item type. A bound
            // left unset keeps the kind's own limit, int.MinValue for Integer.
            var conditional = new AmrTypeAttribute("Integer?") { Max = 9 }.GetAmrType().asConditionalType();
            Assert.Equal(9, ((IntType)conditional.ItemType).Max);
            Assert.Equal(int.MinValue, ((IntType)conditional.ItemType).Min);
            var optional = new AmrTypeAttribute("Real*") { Min = 2 }.GetAmrType().asOptionalType();
            Assert.Equal(2f, ((FloatType)optional.ItemType).Min);
        }

        [Fact]
        public void NillableIsWrappedInConditionalOnce()
        {
            // IsNillable wraps a plain type in a conditional and leaves an already conditional
            // type unnested. An optional type stays optional.
            var type = new AmrTypeAttribute("Real") { IsNillable = true }.GetAmrType();
            Assert.Equal(TypeKind.Float, type.asConditionalType().ItemType.Kind);
            var already = new AmrTypeAttribute("Real?") { IsNillable = true }.GetAmrType();
            Assert.Equal(TypeKind.Float, already.asConditionalType().ItemType.Kind);
            Assert.Equal(TypeKind.Optional, new AmrTypeAttribute("Real*") { IsNillable = true }.GetAmrType().Kind);
        }

        [Fact]
        public void UnknownTypeGivesNull()
        {
            // An unknown name yields null, with IsNillable and Min not applied.
            Assert.Null(new AmrTypeAttribute("NoSuchType") { IsNillable = true, Min = 1 }.GetAmrType());
        }
    }

    public class AmrConverterTests
    {
        /// <summary>
        /// Accepts only integer AMR data as a source and only real as a target. Its conversion from
        /// AMR always throws, which the message test relies on.
        /// </summary>
        private sealed class IntConverter : IAmrConverter
        {
            public Type GetConverterType() { return typeof(int); }
            public string GetTypeName() { return "Integer"; }
            public AmrConversionMode CheckConversionFrom(Amr.Type type) { return type.Kind == TypeKind.Int ? AmrConversionMode.Normal : AmrConversionMode.None; }
            /// <summary>
            /// The target mode combines Normal with WithTypeConversion, and CanConvertTo is
            /// expected to report true for it.
            /// </summary>
            public AmrConversionMode CheckConversionTo(Amr.Type type) { return type.Kind == TypeKind.Float ? AmrConversionMode.Normal | AmrConversionMode.WithTypeConversion : AmrConversionMode.None; }
            public bool ShouldDispose(object data) { return false; }
            public bool ConvertFromAmr(Amr.Data sourceData, ref object destinationData) { throw new BadAmrConversionException(this, sourceData); }
            public void ConvertToAmr(object sourceData, ref Amr.Data destinationData) { }
            public Amr.Data ConvertToDefaultAmr(object data) { return null; }
        }

        /// <summary>
        /// Looked up by name in the host environment when the class is first used, then reused by
        /// the capability checks.
        /// </summary>
        private static readonly Amr.Type Integer = Amr.Type.Env.GetType("Integer"), Real = Amr.Type.Env.GetType("Real");

        [Fact]
        public void ConverterCapabilitiesFromItsModes()
        {
            var converter = new IntConverter();
            Assert.True(converter.CanConvertFrom(Integer));
            Assert.False(converter.CanConvertFrom(Real));
            Assert.True(converter.CanConvertTo(Real));
            Assert.False(converter.CanConvertTo(Integer));
            // FromBool maps true to Normal and false to None.
            Assert.Equal(AmrConversionMode.Normal, ConversionModeHelper.FromBool(true));
            Assert.Equal(AmrConversionMode.None, ConversionModeHelper.FromBool(false));
        }

        [Fact]
        public void BadConversionNamesConverterAndData()
        {
            IAmrConverter converter = new IntConverter();
            object result = null;
            var ofNull = Assert.Throws<BadAmrConversionException>(() => converter.ConvertFromAmr(null, ref result));
            // The message puts the converter's type, Int32, after "from" and the data after "to":
            // [null reference] for null data.
            Assert.Equal("Bad AMR data conversion. Unable to convert data from type Int32 to [null reference].", ofNull.Message);
            var ofObject = new BadAmrConversionException(converter, new Amr.Data(new Amr.Type(TypeKind.Object, "Image")));
            // For real data the message ends with the object type's name, or with the kind for a
            // scalar type.
            Assert.EndsWith("to Image.", ofObject.Message);
            var ofScalar = new BadAmrConversionException(converter, new Amr.Data(new IntType(0, 5)));
            Assert.EndsWith("to Int.", ofScalar.Message);
        }
    }
}
