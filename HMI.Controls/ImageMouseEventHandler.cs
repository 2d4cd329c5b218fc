/*
 * Declares the handler signature for events carrying ImageMouseEventArgs in image coordinates.
 */
namespace HMI.Controls
{
    public delegate void ImageMouseEventHandler(object sender, ImageMouseEventArgs e);
}
