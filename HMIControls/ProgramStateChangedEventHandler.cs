using System;

namespace HMI
{
    /// <summary>
    /// Represents a method that will handle ProgramStateChanged events raised by IProgramControlService type.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A ProgramStateChangedEventArgs that contains the event data.</param>
    public delegate void ProgramStateChangedEventHandler(
        Object sender,
        ProgramStateChangedEventArgs e);
}
