/*
 * Declares a receiver that takes a pair of float values together.
 */
namespace HMI.Controls
{
    public interface IFloatRangeDataHandler
    {
        void SetData(float value1, float value2);
    }
}
