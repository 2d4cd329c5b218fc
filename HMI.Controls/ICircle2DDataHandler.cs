/*
 * Declares a receiver that takes three floats named x, y and r.
 */
namespace HMI.Controls
{
    public interface ICircle2DDataHandler
    {
        void SetData(float x, float y, float r);
    }
}
