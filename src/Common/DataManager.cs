using Microsoft.Data.Sqlite;

namespace brideVo.Common
{
    /// <summary>
    /// Reads channel data from the database.
    /// </summary>
    public static class DataManager
    {
        /// <summary>
        /// The bytes of the channel's default template, or null when it has none.
        /// </summary>
        public static byte[] GetChannelDefaultTemplate(int channelId)
        {
            using (SqliteConnection connection = new SqliteConnection(GenericConfigManager.DB_CONNECTION_STRING))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT CAST(Template AS BLOB) FROM ChannelDefaultTemplate WHERE ChannelId = $channelId";
                command.Parameters.AddWithValue("$channelId", channelId);
                return command.ExecuteScalar() as byte[];
            }
        }
    }
}
