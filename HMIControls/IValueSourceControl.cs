using System;

namespace HMI
{
    /// <summary>
    /// Interface that allows HMI component to derive values from externalized controls
    /// that utilize this interface. Internal containers of HMI components like state, text
    /// or source handler can be built upon this interface. Such controls can be assigned
    /// to component containers by external controls, that can then link component containers
    /// with designer outputs, or internally by parent HMI components.
    /// </summary>
    public interface IValueSourceControl
    {
        /// <summary>
        /// Signalizes that the value has changed
        /// </summary>
        event EventHandler ValueChanged;

        /// <summary>
        /// Gets current value, returned as a string.
        /// </summary>
        /// <returns>A String representing current value.</returns>
        String GetValue();
    }
}
