using System;

namespace HMI
{
    /// <summary>
    /// Represents a method that will handle program events raised by IProgramControlService type.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A ProgramEventArgs that contains the event data.</param>
    public delegate void ProgramEventHandler(
        Object sender,
        ProgramEventArgs e);
}
