using System;
using System.Runtime.CompilerServices;

namespace HMI
{
    /// <summary>
    /// Attribute indicating that a property, commonly an abstract type, holds a reference
    /// to a HMI component. If the property type is an abstract type, it must extend or implement
    /// one of the types that are associated with HMI component with the conforming HMIToolboxAttribute
    /// (a type cannot be used in such a way without that attribute).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class HMIComponentAssociationPropertyAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes an instance of a HMIComponentAssociationPropertyAttribute.
        /// </summary>
        public HMIComponentAssociationPropertyAttribute(){}

        /// <summary>
        /// The attribute carries no state, so any two instances compare equal. Instances of
        /// subclasses also match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is HMIComponentAssociationPropertyAttribute;
        }

        /// <summary>
        /// Attribute.GetHashCode depends only on the type and field values. Two instances of this
        /// class therefore hash alike, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
