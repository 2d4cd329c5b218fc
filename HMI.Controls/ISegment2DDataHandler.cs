/*
 * Declares a receiver that takes a segment as two endpoints, four floats.
 */
namespace HMI.Controls
{
    public interface ISegment2DDataHandler
    {
        void SetData(float x1, float y1, float x2, float y2);
    }
}
