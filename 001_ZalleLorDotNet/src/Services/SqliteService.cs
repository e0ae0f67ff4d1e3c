/*
 * Stores channel values in a SQLite table keyed by channel number so they can be saved and read
 * back. Initialize must run first: it opens the single static connection and creates the table,
 * and every other method uses that connection and locks on it. SaveChannelValue looks the channel
 * up and then updates its row or inserts a new one.
 */
using System;
using System.Data.SQLite;

namespace ZalleLor.DotNet.Services
{
    public class SqliteService
    {
        private static SQLiteConnection dbConnection;
        private static string dataSource;

        /// <summary>
        /// Opens the database file, creating it and its table when they are missing.
        /// </summary>
        public static void Initialize(string _dataSource)
        {
            dataSource = _dataSource;
            dbConnection = new SQLiteConnection("Data Source=" + dataSource);
            dbConnection.Open();

            // The primary key allows one row per channel, and a uint channel number fits in
            // SQLite's 64-bit integer.
            string query = "CREATE TABLE IF NOT EXISTS ChannelValues (ChannelNumber INTEGER PRIMARY KEY, ChannelValue REAL)";
            SQLiteCommand cmd = new SQLiteCommand(query, dbConnection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Called only from SaveChannelValue, inside its lock, after a lookup has found the row.
        /// </summary>
        private static void UpdateChannelValue(uint channelNumber, double channelValue)
        {
            string query = "UPDATE ChannelValues SET ChannelValue = @channelValue WHERE ChannelNumber = @channelNumber";
            SQLiteCommand cmd = new SQLiteCommand(query, dbConnection);
            cmd.Parameters.AddWithValue("@channelValue", channelValue);
            cmd.Parameters.AddWithValue("@channelNumber", channelNumber);
            cmd.ExecuteNonQuery();
        }

        private static void InsertChannelValue(uint channelNumber, double channelValue)
        {
            string query = "INSERT INTO ChannelValues (ChannelNumber, ChannelValue) VALUES (@channelNumber, @channelValue)";
            SQLiteCommand cmd = new SQLiteCommand(query, dbConnection);
            cmd.Parameters.AddWithValue("@channelNumber", channelNumber);
            cmd.Parameters.AddWithValue("@channelValue", channelValue);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the channel's row, or adds it when the channel has none yet.
        /// </summary>
        public static void SaveChannelValue(uint channelNumber, double channelValue)
        {
            // The lookup and the write share one lock, so another SaveChannelValue call cannot
            // insert the same channel in between. The nested lock in GetChannelValue is on the
            // same object and thread, and C# locks are reentrant, so it does not block.
            lock (dbConnection)
            {
                double storedValue = 0.0;
                if (GetChannelValue(channelNumber, ref storedValue))
                {
                    UpdateChannelValue(channelNumber, channelValue);
                }
                else
                {
                    InsertChannelValue(channelNumber, channelValue);
                }
            }
        }

        public static bool GetChannelValue(uint channelNumber, ref double value)
        {
            lock (dbConnection)
            {
                string query = "SELECT ChannelValue FROM ChannelValues WHERE ChannelNumber = @channelNumber";
                SQLiteCommand cmd = new SQLiteCommand(query, dbConnection);
                cmd.Parameters.AddWithValue("@channelNumber", channelNumber);
                object result = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the stored value is
                // NULL. Both count as no value, and the caller's value is left unchanged.
                if (result == null || result is DBNull)
                {
                    return false;
                }

                value = Convert.ToDouble(result);
                return true;
            }
        }
    }
}
