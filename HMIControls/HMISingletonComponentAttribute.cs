using System;

namespace HMI
{
    /// <summary>
    /// This attribute prevents addition of the component in the editor's GUI when the component
    /// has already been added. It is up to the plugin developer to ensure that the class is
    /// properly implemented to support such behavior.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HMISingletonComponentAttribute : Attribute
    {
        /// <summary>
        /// This is a marker only and carries no data. AttributeUsage leaves Inherited at true, so
        /// subclasses are marked when lookups include inheritance.
        /// </summary>
        public HMISingletonComponentAttribute()
        {
        }
    }
}
