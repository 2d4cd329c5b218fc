using System;

namespace HMI
{
    /// <summary>
    /// Attribute that allows for marking a class as associated with a HMI component and specifying options
    /// related to component visibility in the GUI Visualizer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HMIToolboxAttribute : Attribute
    {
        /// <summary>
        /// Null means hidden. An empty string means visible with no category. Only the bool
        /// constructor with false produces null.
        /// </summary>
        private string category;

        /// <summary>
        /// Initializes a visible HMIToolboxAttribute instance with a specific category name.
        /// A null category name is treated as an empty one.
        /// </summary>
        /// <param name="visibleCategoryName">
        /// Name of the category in GUI Visualizer.
        /// </param>
        public HMIToolboxAttribute(string visibleCategoryName)
        {
            // Coalescing null keeps this constructor always visible, so a null name cannot hide
            // the component.
            category = visibleCategoryName ?? "";
        }

        /// <summary>
        /// Initializes a HMIToolboxAttribute instance with an empty category name and the given visibility.
        /// </summary>
        /// <param name="visible">
        /// Determines whether the class should be visible in GUI Visualizer.
        /// </param>
        public HMIToolboxAttribute(bool visible)
        {
            category = visible ? "" : null;
        }

        /// <summary>
        /// Category name of the component.
        /// Always returns string.Empty if IsVisible property is false.
        /// </summary>
        public string CategoryName
        {
            // Hidden and uncategorised components both return an empty string here. Use IsVisible
            // to tell them apart.
            get { return category ?? ""; }
        }

        /// <summary>
        /// Indicates whether component should be visible in GUI Visualizer
        /// </summary>
        public bool IsVisible
        {
            get { return category != null; }
        }
    }
}
