using System;

namespace HMI.Data
{
    /// <summary>
    /// Defines AMR converter's supported conversion modes
    /// </summary>
    /// <remarks>
    /// This enumeration can be used in the bitfield context. In simple use cases it defines two following values:
    /// - None, which indicates that the conversion is not possible,
    /// - Normal, which indicates that the conversion is possible.
    /// However, these flags can be combined. More complex cases can have one more value:
    /// - WithTypeConversion, which indicates that a conversion is possible when a type conversion step is included. This flag needs to be combined with Normal, otherwise the conversion mode is considered invalid,
    /// Flag values are returned by IAmrConverter.CheckConversionTo and IAmrConverter.CheckConversionFrom methods,
    /// which determine which types of AMR data the converter can understand.
    /// </remarks>
    public enum AmrConversionMode
    {
        /// <summary>
        /// None is zero, so a mode compares unequal to None as soon as any bit is set.
        /// </summary>
        None = 0x0,
        Normal = 0x1,
        /// <summary>
        /// This value is valid only when combined with Normal (giving 3). The value 2 on its own is
        /// an invalid mode.
        /// </summary>
        WithTypeConversion = 0x2
    };

    /// <summary>
    /// Contains extension methods for AMR converter interface
    /// </summary>
    public static class ConversionModeHelper
    {
        /// <summary>
        /// Tests whether converter can be used to convert data from the specified AMR type.
        /// </summary>
        /// <param name="converter">
        /// Source converter.
        /// </param>
        /// <param name="type">
        /// AMR type to be tested against.
        /// </param>
        /// <remarks>
        /// This method is supplementary and does not provide essential functionality,
        /// but makes the code more readable in certain situations.
        /// </remarks>
        public static bool CanConvertFrom(this IAmrConverter converter, Amr.Type type)
        {
            // Any nonzero mode counts as convertible, including Normal | WithTypeConversion.
            return (converter.CheckConversionFrom(type) != AmrConversionMode.None);
        }

        /// <summary>
        /// Tests whether converter can be used to convert data to type
        /// </summary>
        /// <param name="converter">
        /// Source converter.
        /// </param>
        /// <param name="type">
        /// AMR type to be tested against.
        /// </param>
        /// <remarks>
        /// This method is supplementary and does not provide essential functionality,
        /// but makes the code more readable in certain situations.
        /// </remarks>
        public static bool CanConvertTo(this IAmrConverter converter, Amr.Type type)
        {
            return (converter.CheckConversionTo(type) != AmrConversionMode.None);
        }

        /// <summary>
        /// Maps true to Normal and false to None. It never sets WithTypeConversion, so it suits
        /// converters whose check is a plain yes or no.
        /// </summary>
        public static AmrConversionMode FromBool(bool value)
        {
            return value ? AmrConversionMode.Normal : AmrConversionMode.None;
        }
    }
}
