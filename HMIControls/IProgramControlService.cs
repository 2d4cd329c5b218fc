namespace HMI
{
    /// <summary>
    /// Interface that allows starting, iterating or stopping the program. 
    /// </summary>
    public interface IProgramControlService
    {
        /// <summary>
        /// Starts the node.
        /// </summary>
        void StartProgram();

        /// <summary>
        /// Iterates the node.
        /// </summary>
        void IterateProgram();

        /// <summary>
        /// Stops the node.
        /// </summary>
        void StopProgram();

        /// <summary>
        /// Event called when the state of the program changes.
        /// </summary>
        event ProgramStateChangedEventHandler ProgramStateChanged;

        /// <summary>
        /// Event called when the program's environment wishes to notify the program of a certain event (closing, load, etc).
        /// </summary>
        event ProgramEventHandler ProgramEvent;
    }
}
