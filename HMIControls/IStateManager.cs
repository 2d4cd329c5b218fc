using System;
using System.Windows.Forms;

namespace HMI
{
    /// <summary>
    /// Provides necessary functionality to store and restore all WinForms component data for a given named form.
    /// </summary>
    public interface IStateManager
    {
        /// <summary>
        /// Project directory useful when multiple projects should keep their state (e.g. window layout) in separated directories.
        /// </summary>
        String ProjectDirectory {get;}

        /// <summary>
        /// Registers a named component whose state should be saved and restored.
        /// </summary>
        void AddComponent(String name, Object component);

        /// <summary>
        /// Saves the state of the given container and its child components to a file.
        /// </summary>
        void SaveState(String fileName, Control container);

        /// <summary>
        /// Restores the state of the given container and its child components from a file.
        /// </summary>
        void LoadState(String fileName, Control container);

        /// <summary>
        /// Event that is raised when a state has been saved.
        /// </summary>
        event StateLoadEventHandler StateSaved;

        /// <summary>
        /// Event that is raised when a state has been loaded.
        /// </summary>
        event StateLoadEventHandler StateLoaded;
    }
}
