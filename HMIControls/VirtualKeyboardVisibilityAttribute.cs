using System;

namespace HMI
{
    /// <summary>
    /// Defines what kind of virtual keyboard types are supported by a certain control.
    /// </summary>
    public enum VirtualKeyboardControlVisibility
    {
        /// <summary>
        /// Component is not explicitly marked and default mode should be applied.
        /// </summary>
        Default,
        /// <summary>
        /// Virtual keyboard is not supported and should not be displayed.
        /// </summary>
        Hidden,
        /// <summary>
        /// Regular text input keyboard layout is supported.
        /// </summary>
        RegularText,
        /// <summary>
        /// Numeric input keyboard layout is supported.
        /// </summary>
        NumericText
    }

    /// <summary>
    /// Attribute allowing control class association with specific virtual keyboard type
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class VirtualKeyboardVisibilityAttribute : Attribute
    {
        /// <summary>
        /// Consulted when the Auto keyboard type is requested for a control. Because Inherited
        /// defaults to true, subclasses of a marked control get this value unless they declare
        /// their own.
        /// </summary>
        private VirtualKeyboardControlVisibility visibility;

        /// <summary>
        /// The enum value is stored as given. Values cast from integers outside the defined members
        /// are not rejected.
        /// </summary>
        public VirtualKeyboardVisibilityAttribute(VirtualKeyboardControlVisibility visibility)
        {
            this.visibility = visibility;
        }

        public VirtualKeyboardControlVisibility Visibility => visibility;
    }
}
