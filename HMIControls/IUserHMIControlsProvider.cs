using System;

namespace HMI
{
    /// <summary>
    /// Interface that allows for providing custom HMI controls.
    /// </summary>
    public interface IUserHMIControlsProvider
    {
        /// <summary>
        /// Gets a list of HMI component types.
        /// </summary>
        Type[] GetCustomControlTypes();
    }
}
