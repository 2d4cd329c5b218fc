namespace HMI
{
    /// <summary>
    /// Defines type of visualization for a virtual keyboard
    /// </summary>
    public enum VirtualKeyboardType
    {
        /// <summary>
        /// Virtual keyboard type is determined by the control that receives the keystrokes.
        /// </summary>
        /// <remarks>
        /// Requested keyboard type is determined by checking the control for VirtualKeyboardVisibilityAttribute.
        /// </remarks>
        Auto,
        /// <summary>
        /// Regular virtual keyboard layout that can be used to enter plain text into specified Windows control.
        /// </summary>
        Regular,
        /// <summary>
        /// Numpad virtual keyboard layout that can be used to enter numeric values into specified Windows control.
        /// </summary>
        NumPad
    }
}
