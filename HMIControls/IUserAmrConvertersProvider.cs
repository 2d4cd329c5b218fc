using Amr;
using HMI.Data;

namespace HMI
{
    /// <summary>
    /// Interface that allows for providing custom AMR converters 
    /// </summary>
    public interface IUserAmrConvertersProvider
    {
        /// <summary>
        /// Gets a collection of custom converters.
        /// </summary>
        IAmrConverter[] GetCustomConverters();
    }
}
