/*
 * Lists the possible results of a cPanel quota query.
 */
namespace MuLauncher.Admin.Services
{
    public enum CpanelQuotaStatus
    {
        Success = 0,
        Unlimited = 1,
        Unauthorized = 2,
        Unreachable = 3
    }
}
