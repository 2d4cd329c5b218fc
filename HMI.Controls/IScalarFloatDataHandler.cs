/*
 * Declares a receiver that takes one float value at a time.
 */
namespace HMI.Controls
{
    public interface IScalarFloatDataHandler
    {
        void SetData(float value);
    }
}
