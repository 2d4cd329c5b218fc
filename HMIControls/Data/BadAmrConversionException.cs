using System;

namespace HMI.Data
{
    /// <summary>
    /// Exception class thrown when amr converter throws a conversion exception.
    /// </summary>
    public class BadAmrConversionException : Exception
    {
        /// <summary>
        /// Initializes the instance of BadAmrConversionException.
        /// </summary>
        /// <param name="sourceConverter">A source converter</param>
        /// <param name="data">An incompatible AMR data</param>
        public BadAmrConversionException(IAmrConverter sourceConverter, Amr.Data data) :
            base(FormatMessage(sourceConverter, data)){}

        /// <summary>
        /// Initializes the instance of BadAmrConversionException.
        /// </summary>
        /// <param name="message">An error message</param>
        public BadAmrConversionException(String message) : base(message){}

        /// <summary>
        /// Initializes the instance of BadAmrConversionException.
        /// </summary>
        /// <param name="message">An error message</param>
        /// <param name="innerException">The exception that caused this one</param>
        public BadAmrConversionException(String message, Exception innerException) :
            base(message, innerException) {}

        /// <summary>
        /// The message names the converter's .NET type and the AMR data's type.
        /// </summary>
        private static String FormatMessage(IAmrConverter sourceConverter, Amr.Data data)
        {
            String dataTypeName;
            // The cast to object forces a reference comparison, so any == operator defined for
            // Amr.Data is bypassed.
            if ((object)data == null)
            {
                dataTypeName = "[null reference]";
            }
            else if (data.TypeKind == Amr.TypeKind.Enumeration ||
                     data.TypeKind == Amr.TypeKind.Object ||
                     data.TypeKind == Amr.TypeKind.Union)
            {
                dataTypeName = data.Type.ToString();
            }
            else
            {
                dataTypeName = data.TypeName;
            }
            return String.Format(
                "Bad AMR data conversion. Unable to convert data from type {0} to {1}.",
                sourceConverter.GetConverterType().Name, dataTypeName);
        }
    }

}
