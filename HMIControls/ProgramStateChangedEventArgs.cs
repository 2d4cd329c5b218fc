/*
 * Read-only snapshot sent with ProgramStateChanged: whether the program is executing and which of
 * IProgramControlService's StartProgram, IterateProgram and StopProgram may currently be called.
 * All four flags are set once in the constructor.
 */
using System;

namespace HMI
{
    public class ProgramStateChangedEventArgs : EventArgs
    {
        private Boolean isExecuting;
        private Boolean canStart;
        private Boolean canIterate;
        private Boolean canStop;

        public ProgramStateChangedEventArgs(
            Boolean isExecuting,
            Boolean canStart,
            Boolean canIterate,
            Boolean canStop)
        {
            this.isExecuting = isExecuting;
            this.canStart = canStart;
            this.canIterate = canIterate;
            this.canStop = canStop;
        }

        public Boolean IsExecuting => isExecuting;
        public Boolean CanStart => canStart;
        public Boolean CanIterate => canIterate;
        public Boolean CanStop => canStop;
    }
}
