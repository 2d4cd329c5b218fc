using System;
using System.Collections.Generic;

namespace HMI.Data
{
    /// <summary>
    /// Describes a single parameter of an event converted to AMR data.
    /// </summary>
    public sealed class EventParameterDescription
    {
        /// <summary>
        /// All properties are get-only, so a description cannot change after construction.
        /// </summary>
        public string Name { get; }
        public Amr.Type Type { get; }
        public string Tip { get; }

        /// <summary>
        /// The tip defaults to an empty string. The name and type are stored as given, without
        /// checks.
        /// </summary>
        public EventParameterDescription(string name, Amr.Type type, string tip = "")
        {
            Name = name;
            Type = type;
            Tip = tip;
        }
    }

    /// <summary>
    /// Converter between .NET objects and AMR data.
    /// </summary>
    public interface IAmrConverter
    {
        /// <summary>
        /// This type's Name appears in BadAmrConversionException messages.
        /// </summary>
        Type GetConverterType();
        string GetTypeName();
        AmrConversionMode CheckConversionFrom(Amr.Type type);
        AmrConversionMode CheckConversionTo(Amr.Type type);
        bool ShouldDispose(object data);
        bool ConvertFromAmr(Amr.Data sourceData, ref object destinationData);
        void ConvertToAmr(object sourceData, ref Amr.Data destinationData);
        Amr.Data ConvertToDefaultAmr(object data);
    }

    /// <summary>
    /// Converter of event arguments into AMR data parameters.
    /// </summary>
    public interface IAmrEventConverter
    {
        Type GetEventArgsType();
        IList<EventParameterDescription> ParametersDescription { get; }
        void ConvertParameter(EventArgs args, int parameterIndex, Amr.Data destinationData);
    }
}
