using System;

namespace HMI
{
    /// <summary>
    /// Attribute allowing association of boolean properties with serializable
    /// HMI objects as state ports.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HMIStatePortAttribute : Attribute
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HMIStatePortAttribute(){}
    }
}
