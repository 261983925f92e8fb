/*
 * Version-control kinds matching the folder names in TargetingConstants; None is zero.
 */
namespace ObvaVex.Targeting
{
    public enum TypeCVS
    {
        None = 0,
        SVN = 1,
        HG = 2,
        GIT = 3,
    }
}
