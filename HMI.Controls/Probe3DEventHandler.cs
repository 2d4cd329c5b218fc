/*
 * Declares the handler signature for events carrying a Probe3DEventArgs payload.
 */
namespace HMI.Controls
{
    public delegate void Probe3DEventHandler(object sender, Probe3DEventArgs e);
}
