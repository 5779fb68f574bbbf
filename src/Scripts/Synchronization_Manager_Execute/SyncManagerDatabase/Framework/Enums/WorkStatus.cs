/*
 * Work states, stored in the database as their int values: Running 0, Succeeded 1, Failed 2.
 */
namespace SyncManagerDatabase.Framework.Enums
{
    public enum WorkStatus
    {
        Running,
        Succeeded,
        Failed
    }
}
