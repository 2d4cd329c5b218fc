using System;
using System.Runtime.CompilerServices;

namespace HMI
{
    /// <summary>
    /// Indicates that bit field program port direction.
    /// </summary>
    [Flags]
    public enum HMIPortDirection
    {
        /// <summary>
        /// Port is not a program port.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Port is a visible input port.
        /// </summary>
        Input = 0x01,

        /// <summary>
        /// Port is a visible output port.
        /// </summary>
        Output = 0x02,

        /// <summary>
        /// Port is a hidden input port.
        /// </summary>
        HiddenInput = 0x04,

        /// <summary>
        /// Port is a hidden output port.
        /// </summary>
        HiddenOutput = 0x08,

        /// <summary>
        /// Port is an output only hidden port. Setting this bit does not change
        /// program behaviour and is used for informational purposes only.
        /// </summary>
        Volatile = 0x10,
    }

    /// <summary>
    /// Attribute that marks a property as a port and allows for additional options
    /// like specifying port name and direction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event)]
    public class HMIPortPropertyAttribute : Attribute
    {
        private HMIPortDirection value;
        /// <summary>
        /// The default is int.MaxValue, the largest possible order. Any port that sets SortingOrder
        /// gets an order no larger than a port that does not.
        /// </summary>
        private int sortingOrder = 0x7fffffff;

        /// <summary>
        /// Initializes attribute instance with the specified port direction.
        /// </summary>
        /// <param name="value">Direction of the port that stands for the property</param>
        public HMIPortPropertyAttribute(HMIPortDirection value)
        {
            // Flags are stored unvalidated. Input | Output makes both IsInput and IsOutput true.
            this.value = value;
        }

        /// <summary>
        /// Indicates whether property stands for an input port.
        /// </summary>
        public bool IsInput
        {
            // Hidden inputs count as inputs. HiddenInput (0x04) alone makes both IsInput and
            // IsInputHidden true.
            get => (value & (HMIPortDirection.Input | HMIPortDirection.HiddenInput)) != 0;
        }

        /// <summary>
        /// Indicates whether property stands for a hidden input port.
        /// </summary>
        public bool IsInputHidden
        {
            // Hidden wins when both bits are set: Input | HiddenInput reports a hidden input.
            get => (value & HMIPortDirection.HiddenInput) != 0;
        }

        /// <summary>
        /// Indicates whether property stands for an output port.
        /// </summary>
        public bool IsOutput
        {
            // Outputs follow the same rule as inputs: either Output or HiddenOutput makes this
            // true.
            get => (value & (HMIPortDirection.Output | HMIPortDirection.HiddenOutput)) != 0;
        }

        /// <summary>
        /// Indicates whether property stands for a hidden output port.
        /// </summary>
        public bool IsOutputHidden
        {
            get => (value & HMIPortDirection.HiddenOutput) != 0;
        }

        /// <summary>
        /// Indicates whether port will only be computed when the node is processed
        /// but whose value will never be used by the program control logic.
        /// </summary>
        public bool IsVolatile
        {
            // Volatile is independent of the direction bits. A value of Volatile alone reports
            // neither input nor output.
            get => (value & HMIPortDirection.Volatile) != 0;
        }

        /// <summary>
        /// Sorting order used when sorting ports.
        /// </summary>
        public int SortingOrder
        {
            get => sortingOrder;
            // Any int is accepted, including negative values, which come before the default.
            set => sortingOrder = value;
        }
    }
}
