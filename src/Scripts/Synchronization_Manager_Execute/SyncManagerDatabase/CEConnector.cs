/*
 * Reads and writes the status of one row in the work table, matching the row on both its id and
 * the connector's token. Both public methods call Execute, which opens a new connection from the
 * "SyncManager" connection string on each call and returns the single scalar result.
 */
using System;
using System.Configuration;
using Npgsql;
using SyncManagerDatabase.Framework.Enums;

namespace SyncManagerDatabase
{
    public class CEConnector
    {
        private readonly Guid _token;

        public CEConnector(Guid token)
        {
            _token = token;
        }

        public static void UpdateWorkStatus(CEConnector connector, Guid workId, WorkStatus status)
        {
            // If no row matches the id and token, the UPDATE changes nothing and raises no error,
            // since the scalar result is discarded.
            Execute(connector, workId, "UPDATE work SET status = @status WHERE id = @id AND token = @token", status);
        }

        public static WorkStatus GetWorkStatus(CEConnector connector, Guid workId)
        {
            // When no row matches, ExecuteScalar gives null and this unboxing cast throws.
            return (WorkStatus)(int)Execute(connector, workId, "SELECT status FROM work WHERE id = @id AND token = @token", null);
        }

        private static object Execute(CEConnector connector, Guid workId, string sql, WorkStatus? status)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["SyncManager"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("id", workId);
                command.Parameters.AddWithValue("token", connector._token);
                // The SELECT has no @status, so a status parameter is added only when a value is
                // passed.
                if (status.HasValue)
                    command.Parameters.AddWithValue("status", (int)status.Value);
                return command.ExecuteScalar();
            }
        }
    }
}
