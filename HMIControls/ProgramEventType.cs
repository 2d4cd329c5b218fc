/*
 * Kinds of program and application lifecycle notifications carried by ProgramEventArgs.
 */
namespace HMI
{
    public enum ProgramEventType
    {
        ApplicationLoad,
        ApplicationClosing,
        ProgramStart,
        ProgramStop
    }
}
