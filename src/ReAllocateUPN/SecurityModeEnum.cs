/*
 * Picks SQL Server login or Windows integrated authentication for credentials.
 */
namespace ReAllocateUPN
{
    internal enum SecurityModeEnum
    {
        SecurityModeSQLServer,
        SecurityModeWindows
    }
}
