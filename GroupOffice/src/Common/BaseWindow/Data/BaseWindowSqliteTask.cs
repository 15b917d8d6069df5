/*
 * Queues reads and writes of a window's saved size, keyed by an identity string, as a task for
 * SqliteTaskMgt. A request method records a command code and its parameters in the inherited
 * mCommand and mParamMap, then pushes this instance. Later, worker runs that command against
 * BaseWindowSqliteData and leaves a SqliteResultTO in mResultObject.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using GroupOffice.Common.Sqlite;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Common.BaseWindow.Data
{
    class BaseWindowSqliteTask : SqliteTask
    {
        private const int SAVE_WINDOWINFO = 1;
        private const int GET_WINDOWINFO = 2;

        private const string F_IDENTITY = "IDENTITY";
        private const string F_WIDTH = "WIDTH";
        private const string F_HEIGHT = "HEIGHT";

        public void SaveWindowSize(string indentity, double width, double height)
        {
            mCommand = SAVE_WINDOWINFO;
            mParamMap.Add(F_IDENTITY, indentity);
            // Width and height are stored as their default string forms, so 800.5 becomes "800.5",
            // and they reach saveWindowSize as strings.
            mParamMap.Add(F_WIDTH, width + "");
            mParamMap.Add(F_HEIGHT, height + "");
            SqliteTaskMgt.getInstance().push(this);
        }

        public void GetWindowSize(string indentity)
        {
            mCommand = GET_WINDOWINFO;
            mParamMap.Add(F_IDENTITY, indentity);
            SqliteTaskMgt.getInstance().push(this);
        }

        public override void worker(object sender, DoWorkEventArgs e)
        {
            var data = new BaseWindowSqliteData();
            var result = new SqliteResultTO();
            // The code starts as success and is replaced only by the two caught exception types.
            // Any other exception leaves worker without setting mResultObject, though the finally
            // still closes the data object. A command matching neither case leaves obj unset with
            // a success code.
            result.code = GOExCode.SUCCESS;
            try
            {
                switch (mCommand)
                {
                    case SAVE_WINDOWINFO:
                        result.obj = data.saveWindowSize(mParamMap[F_IDENTITY] as string, mParamMap[F_WIDTH] as string, mParamMap[F_HEIGHT] as string);
                        break;
                    case GET_WINDOWINFO:
                        result.obj = data.getWindowSize(mParamMap[F_IDENTITY] as string);
                        break;
                }
            }
            catch (SQLiteException se)
            {
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                Logger.writeError("BaseWindowSqliteTask/worker SQLiteException msg - " + se.Message + ", Source=" + se.Source + ", Command=" + mCommand);
            }
            catch (NullReferenceException ne)
            {
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                Logger.writeError("BaseWindowSqliteTask/worker Command=" + mCommand + ", NullReferenceException msg - " + ne.Message + ", Source=" + ne.Source);
            }
            finally
            {
                data.Close();
            }

            mResultObject = result;
        }
    }
}
