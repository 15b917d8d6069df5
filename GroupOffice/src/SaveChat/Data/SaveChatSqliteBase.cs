/*
 * Opens the local SQLite database for saved chats and keeps its SaveChat table in step with
 * DATABASEVERSION. The constructor opens the connection, makes sure the one-column version table
 * exists, then compares the stored version with DATABASEVERSION. A missing or different version
 * drops and recreates the SaveChat table, which discards every saved row, and then records the new
 * version. Subclasses share mConnection and send their own commands through it. Close clears the
 * cached DataSet and DataTable and closes that connection.
 */
using System.Data.SQLite;
using GroupOffice.Common;
using GroupOffice.Properties;
using GroupOffice.Util;
using GroupOffice.Common.Server;
using System;
using System.Data;

namespace GroupOffice.SaveChat.Data
{
    class SaveChatSqliteBase
    {
        protected SQLiteConnection mConnection;
        protected SQLiteDataAdapter mAdapter;
        protected DataSet mDataSet = new DataSet();
        protected DataTable mDataTable = new DataTable();

        /// <summary>
        /// Changing this value makes the next construction drop and recreate the SaveChat table,
        /// deleting all saved chats.
        /// </summary>
        protected static string DATABASEVERSION = "1";
        //~ Table ------------------
        protected static string TABLE_VERSION = "Database_Version";
        public static string CREATE_TABLE_VERSION = "CREATE TABLE  IF NOT EXISTS "
            + TABLE_VERSION + " (version VARCHAR )";

        protected static string TABLE_SAVE_CHAT = "SaveChat";
        /// <summary>
        /// Has no IF NOT EXISTS, so it is run only straight after DROP_TABLE_SAVE_CHAT. Every
        /// column except id is text, and saveAt holds the local-time string written by the insert.
        /// </summary>
        public static string CREATE_TABLE_SAVE_CHAT = "CREATE TABLE "
            + TABLE_SAVE_CHAT
            + " (id INTEGER PRIMARY KEY AUTOINCREMENT, host VARCHAR, userid VARCHAR, chatType VARCHAR, chatSeq VARCHAR, chatMember VARCHAR, saveAt  VARCHAR, title VARCHAR, thumbnail VARCHAR, content VARCHAR )";
        public static string DROP_TABLE_SAVE_CHAT = "DROP TABLE IF EXISTS " + TABLE_SAVE_CHAT;

        public SaveChatSqliteBase()
        {
            SetConnection();
            // The version table must exist before CheckDatabaseVersion reads it.
            this.ExecuteQuery(CREATE_TABLE_VERSION);
            this.CheckDatabaseVersion();
        }

        //~ Check & Init -------------------------------------
        public bool CheckDatabaseVersion()
        {
            // Returns true when the table was rebuilt. Example: on a new file there is no version
            // row, so GetCurrentDatabaseVersion inserts and returns "0". That differs from "1", so
            // the table is dropped and created and the version is set to 1. The next run reads "1"
            // and returns false.
            string currentVersion = GetCurrentDatabaseVersion();
            Logger.writeInfo("CheckDatabaseVersion/ version=" + currentVersion);
            if (currentVersion == null ||
                !currentVersion.Equals(DATABASEVERSION))
            {
                int result = ExecuteQuery(DROP_TABLE_SAVE_CHAT);
                Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_SAVE_CHAT result=" + result);
                result = ExecuteQuery(CREATE_TABLE_SAVE_CHAT);
                Logger.writeDebug("checkDatabaseVersion/CREATE_TABLE_SAVE_CHAT result=" + result);

                SetCurrentDataVersion(DATABASEVERSION);
                return true;
            }
            return false;
        }

        private void SetCurrentDataVersion(string version)
        {
            // Updates every row of the version table. CheckDatabaseVersion calls
            // GetCurrentDatabaseVersion first, so a row is there to change.
            ExecuteQuery("UPDATE " + TABLE_VERSION + " SET version=" + version);
        }

        /// <summary>
        /// Reads only the first row. If the table is empty, it inserts a row holding "0" and
        /// returns "0", which makes the caller rebuild the table.
        /// </summary>
        private string GetCurrentDatabaseVersion()
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            int count = 0;
            string query = "SELECT version FROM " + TABLE_VERSION;

            Logger.writeDebug("SaveChatSqliteBase/GetCurrentDatabaseVersion query=" + query);
            cmd.CommandText = query;
            int resultCount = 0;
            string resultVersion = "0";

            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    resultVersion = reader.GetValue(0).ToString();
                    resultCount++;
                }
            }

            Logger.writeDebug("SaveChatSqliteBase/GetCurrentDatabaseVersion complete resultCount=" + count);

            if (resultCount == 0)
            {
                ExecuteQuery("INSERT INTO " + TABLE_VERSION + " ( version ) values (" + resultVersion + ")");
            }
            return resultVersion;
        }

        protected void SetConnection()
        {
            try
            {
                // The file path is fixed and sits under the application data folder.
                string dbPath = FileUtil.GetApplicationDataPath() + "/groupoffice_chat_resource.xdib";
                // Closes any connection already held, so a second call, such as the one in the
                // subclass constructor, replaces it instead of leaving two open.
                if (mConnection != null)
                    mConnection.Close();
                mConnection = new SQLiteConnection("Data Source=" + dbPath +
                        ";Version=3;New=True;Compress=True;Password=YOUR_DB_PASSWORD");

                mConnection.Open();
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown. mConnection may then be null or unopened, so
                // the next command throws.
                Logger.writeError("SaveChatSqliteBase/SetConnection Exception " + e);
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows and gives back the affected-row count. The command
        /// is disposed after each call.
        /// </summary>
        private int ExecuteQuery(String txtQuery)
        {
            using (SQLiteCommand command = mConnection.CreateCommand())
            {
                command.CommandText = txtQuery;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// After this call, queries on this instance need SetConnection again.
        /// </summary>
        public void Close()
        {
            mDataTable.Clear();
            mDataSet.Clear();
            mConnection.Close();
        }
    }
}
