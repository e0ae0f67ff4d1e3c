using System.Data.SQLite;

namespace ZalleLor.DotNet.Services
{
    public class SqliteService
    {
        private static SQLiteConnection dbConnection;
        private static string dataSource;

        public static void Initialize(string _dataSource)
        {
        }

        /// <summary>
        /// Overwrites the value of an existing row only; when no row has this channel number the
        /// statement changes nothing.
        /// </summary>
        private static void UpdateChannelValue(uint channelNumber, double channelValue)
        {
            string query = "UPDATE ChannelValues SET ChannelValue = @channelValue WHERE ChannelNumber = @channelNumber";
            SQLiteCommand cmd = new SQLiteCommand(query, dbConnection);
            cmd.Parameters.AddWithValue("@channelValue", channelValue);
            cmd.Parameters.AddWithValue("@channelNumber", channelNumber);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds a new row for the channel, for channels that have no stored value yet.
        /// </summary>
        private static void InsertChannelValue(uint channelNumber, double channelValue)
        {
            string query = "INSERT INTO ChannelValues (ChannelNumber, ChannelValue) VALUES (@channelNumber, @channelValue)";
            SQLiteCommand cmd = new SQLiteCommand(query, dbConnection);
            cmd.Parameters.AddWithValue("@channelNumber", channelNumber);
            cmd.Parameters.AddWithValue("@channelValue", channelValue);
            cmd.ExecuteNonQuery();
        }

        public static void SaveChannelValue(uint channelNumber, double channelValue)
        {
        }

        /// <summary>
        /// The value comes back through the ref parameter, and the return value says whether it was
        /// filled in.
        /// </summary>
        public static bool GetChannelValue(uint channelNumber, ref double value)
        {
            return false;
        }
    }
}
