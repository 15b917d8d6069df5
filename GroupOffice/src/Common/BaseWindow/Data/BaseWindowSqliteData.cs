/*
 * Stores window sizes in the window_info SQLite table, keyed by a window identity string; the
 * table's UNIQUE constraint allows one row per identity. saveWindowSize checks for a row and then
 * inserts or updates it inside one transaction. getWindowSize reads width and height back as
 * strings, or returns null when nothing has been saved. Both methods run on the connection opened
 * through SqliteData.SetConnection.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using GroupOffice.Common.Sqlite;
using GroupOffice.Util;

namespace GroupOffice.Common.BaseWindow.Data
{
    class BaseWindowSqliteData : SqliteData
    {

        /// <summary>
        /// The base constructor has already opened a connection. SetConnection closes it and opens
        /// a fresh one, so each instance holds one open connection.
        /// </summary>
        public BaseWindowSqliteData()
        {
            SetConnection();
        }

        /// <summary>
        /// window 창 크기를 저장
        /// </summary>
        /// <param name="windowIdentity"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public int saveWindowSize(string windowIdentity, string width, string height)
        {
            // Returns the row count reported by the insert or the update, normally 1. Width and
            // height are stored exactly as given, as text.
            Logger.writeDebug("BaseWindowSqliteData/saveWindowSize windowIdentity=" + windowIdentity + ", width=" + width + ", height=" + height);
            Logger.writeDebug("mConnection.DataSource=" + mConnection.DataSource);
            Logger.writeDebug("mConnection.PoolCount=" + mConnection.PoolCount);
            Logger.writeDebug("mConnection.State=" + mConnection.State);

            int result = 0;

            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                SQLiteCommand cmdCheck = mConnection.CreateCommand();
                SQLiteCommand cmdInsert = mConnection.CreateCommand();
                SQLiteCommand cmdUpdate = mConnection.CreateCommand();

                // Placeholders are positional, so each command's parameters must be added in the
                // same order as its ? marks.
                String query = "SELECT * FROM " + SqliteData.TABLE_WINDOW_INFO + " WHERE windowIdentity=?";
                String queryInsert = "INSERT INTO " + SqliteData.TABLE_WINDOW_INFO + " (windowIdentity, width, height, updateAt) " +
                    " VALUES( ?, ?, ?,  DATETIME('NOW'))";
                String queryUpdate = "UPDATE " + SqliteData.TABLE_WINDOW_INFO + " SET width=?, height=?, updateAt=DATETIME('NOW') WHERE windowIdentity=?";

                cmdCheck.CommandText = query;
                cmdInsert.CommandText = queryInsert;
                cmdUpdate.CommandText = queryUpdate;

                // The three parameter objects are shared between commands. cmdCheck binds only
                // windowIdentity, and the chosen write command binds all three in its own order.
                SQLiteParameter param_windowIdentity = cmdInsert.CreateParameter();
                SQLiteParameter param_width = cmdInsert.CreateParameter();
                SQLiteParameter param_height = cmdInsert.CreateParameter();

                cmdCheck.Parameters.Add(param_windowIdentity);
                param_windowIdentity.Value = windowIdentity;
                SQLiteDataReader reader = cmdCheck.ExecuteReader();
                bool hasRows = reader.HasRows;
                // The reader is closed so the check statement is finished before the write runs on
                // the same connection.
                reader.Close();

                if (!hasRows)
                {
                    cmdInsert.Parameters.Add(param_windowIdentity);
                    cmdInsert.Parameters.Add(param_width);
                    cmdInsert.Parameters.Add(param_height);

                    param_windowIdentity.Value = windowIdentity;
                    param_width.Value = width;
                    param_height.Value = height;

                    result = cmdInsert.ExecuteNonQuery();
                } else
                {
                    // This order matches the UPDATE text: width, height, then windowIdentity in
                    // the WHERE clause. Swapping them would write the identity into a size column.
                    cmdUpdate.Parameters.Add(param_width);
                    cmdUpdate.Parameters.Add(param_height);
                    cmdUpdate.Parameters.Add(param_windowIdentity);

                    param_width.Value = width;
                    param_height.Value = height;
                    param_windowIdentity.Value = windowIdentity;

                    result = cmdUpdate.ExecuteNonQuery();
                }
                
                cmdCheck.Dispose();
                cmdInsert.Dispose();
                cmdUpdate.Dispose();
                // The commit runs only after the write succeeds. An exception skips it, and the
                // using block disposes the uncommitted transaction.
                transaction.Commit();
                Logger.writeDebug("BaseWindowSqliteData/saveWindowSize result=" + result);
            }

            return result;
        }

        /// <summary>
        /// window 창 크기 가져오기
        /// </summary>
        /// <param name="windowIdentity"></param>
        /// <returns></returns>
        public Hashtable getWindowSize(string windowIdentity)
        {
            Logger.writeDebug("BaseWindowSqliteData/getWindowSize windowIdentity=" + windowIdentity);
            // The table holds "width" and "height" string values for a saved window. It is set to
            // null when no row exists, so callers must check for null before reading sizes.
            Hashtable resultObj = new Hashtable();
            
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                SQLiteCommand cmdQuery = mConnection.CreateCommand();
                
                String query = "SELECT width, height FROM " + SqliteData.TABLE_WINDOW_INFO + " WHERE windowIdentity=?";
                
                cmdQuery.CommandText = query;

                SQLiteParameter param_windowIdentity = cmdQuery.CreateParameter();

                cmdQuery.Parameters.Add(param_windowIdentity);
                param_windowIdentity.Value = windowIdentity;
                
                SQLiteDataReader reader = cmdQuery.ExecuteReader();
                               
                // UNIQUE(windowIdentity) allows at most one row, so a single Read is enough.
                if (reader.Read())
                {
                    resultObj.Add("width",  reader.GetValue(0).ToString());
                    resultObj.Add("height", reader.GetValue(1).ToString());
                }
                else
                {
                    resultObj = null;
                }

                reader.Close();

                Logger.writeDebug("BaseWindowSqliteData/getWindowSize result=" + resultObj);
            }

            return resultObj;
        }
    }
}
