/*
 * Opens the local SQLite database file on construction. When the database version recorded in
 * ApplicationConfigData is missing or differs from DATABASEVERSION, it drops and recreates the
 * Department, Users, Relation and Favorite_User tables, then records the new version. The
 * connection, adapter, data set and table are protected for subclasses, and Close clears the
 * in-memory data before closing the connection.
 */
using System.Data;
using System.Data.SQLite;
using GroupOffice.Util;

namespace GroupOffice.Common.Sqlite
{
    class SqliteData
    {
        /// <summary>
        /// Changing this value makes the next construction drop and recreate all four tables,
        /// losing their rows.
        /// </summary>
        protected static string DATABASEVERSION = "1"; 

        protected static string TABLE_DEPARTMENT = "Department";
        protected static string TABLE_USERS = "Users";
        protected static string TABLE_RELATION = "Relation";
        protected static string TABLE_FAVORITE_USER = "Favorite_User";

        /// <summary>
        /// CREATE TABLE has no IF NOT EXISTS, so these statements succeed only after the matching
        /// DROP has removed any existing table.
        /// </summary>
        public static string CREATE_TABLE_DEPARTMENT = "CREATE TABLE " + TABLE_DEPARTMENT + " (id INT, name VARCHAR, sortOrder INT )";
        public static string CREATE_TABLE_USERS = "CREATE TABLE " + TABLE_USERS + " (userId INT, name VARCHAR, email VARCHAR, position VARCHAR, positionId VARCHAR, mobileNo VARCHAR, thumbnail VARCHAR ) ";
        public static string CREATE_TABLE_RELATION = "CREATE TABLE " + TABLE_RELATION + " (Parent_id INT, Depts_id INT, Member_id INT, p_sortOrder INT, d_sortOrder INT, m_sortOrder INT ) ";
        public static string CREATE_TABLE_FAVORITE_USER = "CREATE TABLE " + TABLE_FAVORITE_USER + " (id INT, name VARCHAR, email VARCHAR, position VARCHAR, thumbnail VARCHAR )";

        public static string DROP_TABLE_DEPARTMENT = "DROP TABLE IF EXISTS " + TABLE_DEPARTMENT;
        public static string DROP_TABLE_USERS = "DROP TABLE IF EXISTS " + TABLE_USERS;
        public static string DROP_TABLE_RELATION = "DROP TABLE IF EXISTS " + TABLE_RELATION;
        public static string DROP_TABLE_FAVORITE_USER = "DROP TABLE IF EXISTS " + TABLE_FAVORITE_USER;

        protected SQLiteConnection mConnection;
        protected SQLiteDataAdapter mAdapter;

        protected DataSet mDataSet = new DataSet();
        protected DataTable mDataTable = new DataTable(); 

        /// <summary>
        /// SetConnection must run first, because CheckDatabaseVersion issues its statements on
        /// mConnection.
        /// </summary>
        public SqliteData()
        {
            SetConnection();
            CheckDatabaseVersion();
        }

        private void CheckDatabaseVersion()
        {
            Logger.writeInfo("CheckDatabaseVersion/ version=" + ApplicationConfigData.GetDataBaseVersion());
            // The version is saved only after all eight statements succeed. If one throws, the
            // exception leaves the constructor, nothing is recorded, and the next construction
            // drops and recreates again.
            if (ApplicationConfigData.GetDataBaseVersion()== null || !ApplicationConfigData.GetDataBaseVersion().Equals(DATABASEVERSION))
            {
                int x = ExecuteQuery(DROP_TABLE_DEPARTMENT);
                Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_DEPARTMENT result=" + x);

                x = ExecuteQuery(DROP_TABLE_USERS);
                Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_USERS result=" + x);
                x = ExecuteQuery(DROP_TABLE_RELATION);
                Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_RELATION result=" + x);

                x = ExecuteQuery(DROP_TABLE_FAVORITE_USER);
                Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_FAVORITE_USER result=" + x);

                x = ExecuteQuery(CREATE_TABLE_DEPARTMENT);
                Logger.writeDebug("checkDatabaseVersion/CREATE_TABLE_DEPARTMENT result=" + x);

                x = ExecuteQuery(CREATE_TABLE_USERS);
                Logger.writeDebug("checkDatabaseVersion/CREATE_TABLE_USERS result=" + x);

                x = ExecuteQuery(CREATE_TABLE_RELATION);
                Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_RELATION result=" + x);
                
                x = ExecuteQuery(CREATE_TABLE_FAVORITE_USER);
                Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_FAVORITE_USER result=" + x);


                ApplicationConfigData.SetDatabaseVersion(DATABASEVERSION);
            }
        }

        protected void SetConnection()
        {
            try
            {
                // The database file sits in the application directory; SQLite creates it on open
                // when it is missing.
                string dataSource = FileUtil.GetApplicationPath() + "/goupoffice.resource.xdib";
                mConnection = new SQLiteConnection("Data Source=" + dataSource + ";Version=3;New=True;Compress=True");
                mConnection.Open();
            }
            catch (System.Exception ex)
            {
                // Failures are only logged, so after a failed open mConnection is either unopened
                // or null, and later statements on it throw.
                Logger.writeError("SqliteData/SetConnection Exception " + ex);
            }
        }


        /// <summary>
        /// Runs a statement that returns no rows and gives back ExecuteNonQuery's count, which
        /// CheckDatabaseVersion only logs.
        /// </summary>
        private int ExecuteQuery(string txtQuery)
        {
            SQLiteCommand sqlCommand = mConnection.CreateCommand();
            sqlCommand.CommandText = txtQuery;
            return sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Clears the cached rows in mDataSet and mDataTable before closing; mConnection must have
        /// been created, or this throws NullReferenceException.
        /// </summary>
        public void Close()
        {
            mDataTable.Clear();
            mDataSet.Clear();
            mConnection.Close();
        }


    }
}
