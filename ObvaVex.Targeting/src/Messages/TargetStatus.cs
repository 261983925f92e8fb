/*
 * Target status values; Offline is zero and the others count up in order.
 */
namespace ObvaVex.Targeting.Messages
{
    public enum TargetStatus
    {
        Offline = 0,
        Empty,
        NotCompiled,
        UnmatchedProject,
        UnmatchedBinary,
        UnmatchedSources,
        Ok,
    }
}
