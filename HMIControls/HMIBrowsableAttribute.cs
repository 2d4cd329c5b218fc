using System;

namespace HMI
{
    /// <summary>
    /// Attribute to associate with an object member that can be accessed from the IDE
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Method)]
    public class HMIBrowsableAttribute : Attribute
    {
        bool value;

        /// <summary>
        /// The flag is set only here and is read through Value. It cannot be changed afterwards.
        /// </summary>
        public HMIBrowsableAttribute(bool value)
        {
            this.value = value;
        }

        public bool Value
        {
            get { return value; }
        }
    }
}
