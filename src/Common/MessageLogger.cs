/*
 * Stores one outbound message as a row in the MessageLog table of the SQLite database named by
 * GenericConfigManager.DB_CONNECTION_STRING. Each call opens its own connection and closes it on
 * return. The message type is stored as its enum name, for example OUTBOUND.
 */
using System;
using Microsoft.Data.Sqlite;

namespace brideVo.Common
{
    /// <summary>
    /// Writes messages to the message log table.
    /// </summary>
    public static class MessageLogger
    {
        public enum MESSAGETYPE { OUTBOUND }

        public static void InsertMessageLog(brideVoOutBoundMessage message, MESSAGETYPE messageType, string remarks, string logDateTime, bool status)
        {
            using (SqliteConnection connection = new SqliteConnection(GenericConfigManager.DB_CONNECTION_STRING))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "INSERT INTO MessageLog (MessageType, MessageCatCode, GroupId, MessageContent, Remarks, LogDateTime, Status) " +
                    "VALUES ($messageType, $messageCatCode, $groupId, $messageContent, $remarks, $logDateTime, $status)";
                command.Parameters.AddWithValue("$messageType", messageType.ToString());
                // The cast to object lets ?? fall back to DBNull.Value, so a null field is written
                // as SQL NULL rather than bound as a null value.
                command.Parameters.AddWithValue("$messageCatCode", (object)message.MessageCatCode ?? DBNull.Value);
                command.Parameters.AddWithValue("$groupId", (object)message.GroupId ?? DBNull.Value);
                command.Parameters.AddWithValue("$messageContent", (object)message.MessageContent ?? DBNull.Value);
                command.Parameters.AddWithValue("$remarks", (object)remarks ?? DBNull.Value);
                // The caller formats the timestamp string; it is stored as given.
                command.Parameters.AddWithValue("$logDateTime", logDateTime);
                command.Parameters.AddWithValue("$status", status);
                command.ExecuteNonQuery();
            }
        }
    }
}
