using System;

namespace HMI
{
    /// <summary>
    /// Interface that allows consuming global HMI services.
    /// HMI designer will call SetHMIServiceProvider method when it creates a control in the GUI Visualizer before the control or its subcomponents are loaded from disk.
    /// </summary>
    public interface IServiceConsumer
    {
        /// <summary>
        /// Lets consumer know that a global service provider is availiable and can be accessed.
        /// </summary>
        /// <param name="provider">Provider associated with this control.</param>
        void SetHMIServiceProvider(IServiceProvider provider);
    }
}
