/*
 * License states: the two active states are 0 and 1, and NotValid is 99.
 */
namespace DALVALIA.Licensing
{
    public enum DALVALIALicenseStatus
    {
        AlwaysActive = 0,
        CurrentlyActive = 1,
        NotValid = 99
    }
}
