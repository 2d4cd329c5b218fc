using System;

namespace HMI
{
    /// <summary>
    /// Indicates that port has been remapped from one property to another in the object model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HMIPortMovedAttribute : Attribute
    {
        String newPropertyName;

        /// <summary>
        /// Initializes the instance of a HMIPortMovedAttribute.
        /// </summary>
        /// <param name="newPropertyName">New name of the property</param>
        public HMIPortMovedAttribute(String newPropertyName)
        {
            // Null, empty and whitespace names throw when reflection instantiates the attribute.
            // NewPropetyName therefore never returns a blank name.
            if (String.IsNullOrWhiteSpace(newPropertyName))
                throw new System.ArgumentException("Empty property name in HMIPortMovedAttribute.");
            this.newPropertyName = newPropertyName;
        }

        /// <summary>
        /// Gets the new name of the property.
        /// </summary>
        public String NewPropetyName => newPropertyName;
    }
}
