/*
 * Declares a receiver that takes one point as x and y floats.
 */
namespace HMI.Controls
{
    public interface IPoint2DDataHandler
    {
        void SetData(float x, float y);
    }
}
