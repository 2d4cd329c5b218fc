using System;

namespace HMI
{
    /// <summary>
    /// Interface that allows for using custom controls for boolean state ports in the designer.
    /// </summary>
    public interface IBooleanSourceControl
    {
        /// <summary>
        /// Event raised when the value changed.
        /// </summary>
        event EventHandler ValueChanged;
        
        /// <summary>
        /// Returns current state port value.
        /// </summary>
        /// <returns>Current value of the state port</returns>
        bool GetValue();
    }
}
