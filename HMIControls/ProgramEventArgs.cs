/*
 * Carries the ProgramEventType of a ProgramEvent raised by IProgramControlService; the value is
 * fixed at construction.
 */
using System;

namespace HMI
{
    public class ProgramEventArgs : EventArgs
    {
        private ProgramEventType eventType;

        public ProgramEventArgs(ProgramEventType eventType)
        {
            this.eventType = eventType;
        }

        public ProgramEventType EventType
        {
            get => eventType;
        }
    }
}
