/*
 * Update permission: the active states are 0 and 1, and NotAllowed is 99.
 */
namespace DALVALIA.Licensing
{
    public enum DALVALIAUpdateStatus
    {
        AlwaysActive = 0,
        CurrentlyActive = 1,
        NotAllowed = 99
    }
}
