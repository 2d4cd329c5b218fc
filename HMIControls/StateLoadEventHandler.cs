using System.Windows.Forms;

namespace HMI
{
    /// <summary>
    /// Represents a method that will handle IStateManager's StateSaved or StateLoaded event.
    /// </summary>
    /// <param name="fileName">State file that has been saved of loaded.</param>
    /// <param name="container">State manager GUI context.</param>
    public delegate void StateLoadEventHandler(
        string fileName,
        Control container);
}
