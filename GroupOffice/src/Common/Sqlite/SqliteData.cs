/*
 * Holds the local SQLite schema, meaning the table names and the CREATE and DROP statements,
 * together with the connection shared by subclasses. The constructor opens a connection to a
 * database file under the application data path. CheckDatabaseVersion compares the version saved
 * in the application config with DATABASEVERSION. On a mismatch, or when no version is saved, it
 * drops and recreates every table and then saves the new version, so all cached rows, window sizes
 * included, are discarded. Subclasses such as BaseWindowSqliteData run their queries on
 * mConnection, and Close closes it.
 */
using System;
using System.IO;
using System.Windows;
using GroupOffice.Util;
using System.Data;
using System.Data.SQLite;


namespace GroupOffice.Common.Sqlite
{
    class SqliteData
    {
        /// <summary>
        /// Changing this value makes the next CheckDatabaseVersion rebuild all tables, because any
        /// saved version other than "18" counts as a mismatch.
        /// </summary>
        protected static String DATABASEVERSION = "18";



        /// <summary>
        /// Static initializers run in textual order, so these names must stay above the CREATE and
        /// DROP strings that concatenate them. Moved below, they would still be null at that point,
        /// and the table name would drop out of each statement.
        /// </summary>
        protected static String TABLE_DEPARTMENT = "department";
        protected static String TABLE_MEMBER = "member";
        protected static String TABLE_RELATION = "relation";
        protected static String TABLE_FAVORITE_USER = "favorite_user";
        protected static String TABLE_CHAT = "chat";
        protected static String TABLE_DOMAIN_CODES= "domain_codes";
        protected static String TABLE_CHAT_TOPMOST = "chat_topmost";
        protected static String TABLE_WINDOW_INFO = "window_info";

        /// <summary>
        /// At most one row per chatWindow value.
        /// </summary>
        public static String CREATE_TABLE_CHAT_TOPMOST = "CREATE TABLE "

            + TABLE_CHAT_TOPMOST

            + " (" + "chatWindow VARCHAR, " +

            " UNIQUE(chatWindow) )"

            ;

        /* domain Codes */
        public static String CREATE_TABLE_DOMAIN_CODES = "CREATE TABLE "

            + TABLE_DOMAIN_CODES

            + " (" + "id INT, " +
            "code VARCHAR, " +
            "name VARCHAR, " +
            "codeType VARCHAR, " +
            "sortOrder INT, " +
            "companyid INT, " +
            " UNIQUE(id) )"

            ;

        /* 채팅. */
        public static String CREATE_TABLE_CHAT = "CREATE TABLE "

            + TABLE_CHAT

            + " (" + "cid VARCHAR, " +
            "chatSeq VARCHAR, " +
            "chatType VARCHAR, " +
            "sendUserName VARCHAR, " +
            "sendUserSeq VARCHAR, " +
            "message VARCHAR, " +
            "messageType VARCHAR, " +
            "createdTime VARCHAR, " +
            "userImage VARCHAR, " +
            "attId VARCHAR, " +
            "attName VARCHAR, " +
            "clientAttPath VARCHAR, " +
            "thumbnailPath VARCHAR, " +
            " UNIQUE(cid) )"


            ;

        /** 조직도 */
        public static String CREATE_TABLE_DEPARTMENT = "CREATE TABLE "

            + TABLE_DEPARTMENT

            + " (" + "id INT, " +
            "name VARCHAR, " +
            "searchName VARCHAR, " +
            "email VARCHAR, " +
            "isCompany INT DEFAULT 0, " +
            "sortOrder INT, " +
            "companyid INT, " +
            "useOrg INT DEFAULT 0, " +
            "UNIQUE(id, companyid) )"
            ;

        /// <summary>
        /// mem_id alone is unique here, unlike the department and relation tables, whose keys
        /// include companyid.
        /// </summary>
        public static String CREATE_TABLE_USERS = "CREATE TABLE "

            + TABLE_MEMBER

            + " (" + "mem_id INT, " +
            "repId INT, " +
            "name VARCHAR, " +
            "searchName VARCHAR, " +
            "email VARCHAR, " +
            "position VARCHAR, " +
            "positionId VARCHAR, " +
            "grade VARCHAR, " +
            "gradeId VARCHAR, " +
            "employeeNumber VARCHAR, " +
            "mobileNo VARCHAR, " +
            "directTel VARCHAR, " +
            "repTel VARCHAR, " +
            "fax VARCHAR, " +
            "job VARCHAR, " +
            "selfInfo VARCHAR, " +
            "birthday VARCHAR, " +
            "anniversary VARCHAR, " +
            "thumbnail VARCHAR, " +
            "customFieldA VARCHAR, " +
            "customFieldB VARCHAR, " +
            "customFieldC VARCHAR, " +
            "customFieldD VARCHAR, " +
            "customFieldE VARCHAR, " +
            "companyid INT, " +
            "UNIQUE(mem_id)) "
            ;

        /// <summary>
        /// The four-column UNIQUE key lets one parent hold the same child under different
        /// companies.
        /// </summary>
        public static String CREATE_TABLE_RELATION = "CREATE TABLE "

            + TABLE_RELATION

            + " (" + "parent_id INT, " +
            "child_depts_id INT, " +
            "child_member_id INT, " +
            "duty_id VARCHAR, " +
            "duty_name VARCHAR, " +
            "member_type VARCHAR, " +
            "child_dept_sortFlag INT, " +
            "sortOrder INT, " +
            "child_dept_sort INT, " +
            "child_mem_sort INT, " +
            "isCompany INT DEFAULT 0, " +
            "companyid INT, " +
            "UNIQUE(parent_id,child_depts_id,child_member_id, companyid) " +
            ") "
            ;

        /// <summary>
        /// This table has no UNIQUE constraint, so the same user can be stored more than once.
        /// </summary>
        public static String CREATE_TABLE_FAVORITE_USER = "CREATE TABLE "

            + TABLE_FAVORITE_USER

            + " (" + "id INT, " +
            "name VARCHAR, " +
            "email VARCHAR, " +
            "position VARCHAR, " +
            "thumbnail VARCHAR, " +
            "companyid INT " +
            ")"
            ;

        /// <summary>
        /// Width and height are text columns. The writes in BaseWindowSqliteData fill updateAt with
        /// DATETIME('NOW').
        /// </summary>
        public static String CREATE_TABLE_WINDOW_INFO = "CREATE TABLE "

            + TABLE_WINDOW_INFO

            + " (" + "windowIdentity VARCHAR, " +
            "width VARCHAR, " +
            "height VARCHAR, " +
            "updateAt DATE, " +
            " UNIQUE(windowIdentity) )"

            ;

        /// <summary>
        /// IF EXISTS lets the drops succeed on a first run, when no tables exist yet.
        /// </summary>
        public static String DROP_TABLE_CHAT = "DROP TABLE IF EXISTS " + TABLE_CHAT;

        public static String DROP_TABLE_DEPARTMENT = "DROP TABLE IF EXISTS " + TABLE_DEPARTMENT;

        public static String DROP_TABLE_USERS = "DROP TABLE IF EXISTS " + TABLE_MEMBER;

        public static String DROP_TABLE_RELATION = "DROP TABLE IF EXISTS " + TABLE_RELATION;

        public static String DROP_TABLE_FAVORITE_USER = "DROP TABLE IF EXISTS " + TABLE_FAVORITE_USER;

        public static String DROP_TABLE_DOMAIN_CODES = "DROP TABLE IF EXISTS " + TABLE_DOMAIN_CODES;

        public static String DROP_TABLE_CHAT_TOPMOST = "DROP TABLE IF EXISTS " + TABLE_CHAT_TOPMOST;

        public static String DROP_TABLE_WINDOW_INFO = "DROP TABLE IF EXISTS " + TABLE_WINDOW_INFO;

        /// <summary>
        /// Opened by SetConnection. Subclasses build their commands and transactions on it.
        /// </summary>
        protected SQLiteConnection mConnection;
        protected SQLiteDataAdapter mAdapter;
        protected DataSet mDataSet = new DataSet();
        protected DataTable mDataTable = new DataTable();

        public SqliteData()
        {
            SetConnection();
        }

        /// <summary>
        /// Returns true after a rebuild and false when the saved version already matches.
        /// </summary>
        public bool CheckDatabaseVersion()
        {


            Logger.writeInfo("CheckDatabaseVersion Start version=" + ApplicationConfigData.GetConfig().GetDataBaseVersion());

            // A missing saved version, as on a first run, is treated like an outdated one.
            if (ApplicationConfigData.GetConfig().GetDataBaseVersion() == null ||
                !ApplicationConfigData.GetConfig().GetDataBaseVersion().Equals(SqliteData.DATABASEVERSION))
            {
                // All eight tables are dropped before any is created, because the CREATE
                // statements lack IF NOT EXISTS and would fail on a table that still exists.
                int r = ExecuteQuery(SqliteData.DROP_TABLE_CHAT);

                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_CHAT result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_DEPARTMENT);

                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_DEPARTMENT result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_USERS);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_USERS result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_RELATION);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_RELATION result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_FAVORITE_USER);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_FAVORITE_USER result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_DOMAIN_CODES);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_DOMAIN_CODES result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_CHAT_TOPMOST);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_CHAT_TOPMOST result=" + r);

                r = ExecuteQuery(SqliteData.DROP_TABLE_WINDOW_INFO);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/DROP_TABLE_WINDOW_INFO result=" + r);


                /* 여기까지 DROP TABLE */

                /* 여기부터 CREATE TABLE */
                r = ExecuteQuery(SqliteData.CREATE_TABLE_CHAT);

                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/CREATE_TABLE_CHAT result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_DEPARTMENT);
                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/CREATE_TABLE_DEPARTMENT result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_USERS);

                if (Logger.isDebug())
                    Logger.writeDebug("checkDatabaseVersion/CREATE_TABLE_USERS result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_RELATION);
                if (Logger.isDebug())
                    Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_RELATION result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_FAVORITE_USER);
                if (Logger.isDebug())
                    Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_FAVORITE_USER result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_DOMAIN_CODES);
                if (Logger.isDebug())
                    Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_DOMAIN_CODES result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_CHAT_TOPMOST);
                if (Logger.isDebug())
                    Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_CHAT_TOPMOST result=" + r);

                r = ExecuteQuery(SqliteData.CREATE_TABLE_WINDOW_INFO);
                if (Logger.isDebug())
                    Logger.writeInfo("checkDatabaseVersion/CREATE_TABLE_WINDOW_INFO result=" + r);

                // The version is saved only after every statement has run. An exception from any
                // statement leaves this method before this line, so the next check rebuilds again.
                ApplicationConfigData.GetConfig().SetDatabaseVersion(SqliteData.DATABASEVERSION);


                return true;
            }
            
            Logger.writeInfo("CheckDatabaseVersion End");
            return false;
        }


        /// <summary>
        /// 미리 생성한 database File Connection 정보를 세팅한다.
        /// </summary>
        protected void SetConnection()
        {
            // A failure here is only logged. Construction still completes, and the error surfaces
            // at the first command run on mConnection.
            try
            {
                String path = FileUtil.GetApplicationDataPath() + "/goupoffice.resource.xdib";

                // A second call on the same instance closes the previous connection before opening
                // the new one.
                if (mConnection != null)
                    mConnection.Close();

                mConnection = new SQLiteConnection("Data Source=" + path + ";Version=3;New=True;Compress=True;" +
                    "Password=YOUR_DATABASE_PASSWORD");
                mConnection.Open();
            }
            catch (Exception ex)
            {
                Logger.writeError("SqliteData/SetConnection Exception ", ex.Message);
            }
        }

        /// <summary>
        /// Runs a statement that returns no result set and returns the count from ExecuteNonQuery,
        /// which the version check only logs.
        /// </summary>
        private Int32 ExecuteQuery(String txtQuery)
        {
            using (SQLiteCommand cmd = mConnection.CreateCommand())
            {
                cmd.CommandText = txtQuery;
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears the cached DataTable and DataSet, then closes the shared connection.
        /// </summary>
        public void Close()
        {
            mDataTable.Clear();
            mDataSet.Clear();
            mConnection.Close();
        }
    }
}
