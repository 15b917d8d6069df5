/*
 * Queues SaveChat database operations so that SqliteTaskMgt can run them later. Each request
 * method stores an operation code in mCommand and its arguments in mParamMap under fixed keys,
 * then pushes this task. worker later reads them back, makes the matching SaveChatSqliteData call
 * on a freshly opened database, and stores a SqliteResultTO in mResultObject. The codes and keys
 * written by the request methods must match the ones the switch in worker reads.
 */
using System;
using System.ComponentModel;
using GroupOffice.Common;
using GroupOffice.Properties;
using GroupOffice.SaveChat.Model;
using GroupOffice.Util;

using GroupOffice.Common.Sqlite;
using System.Data.SQLite;

namespace GroupOffice.SaveChat.Data
{
    class SaveChatSqliteTask : SqliteTask
    {
        #region SqliteTask command
        /// <summary>
        /// Operation codes stored in mCommand. The switch in worker uses these values to choose the
        /// data call.
        /// </summary>
        private const int INSERT_CHAT = 1;
        private const int GET_SAVECHAT_LIST = 2;
        private const int GET_SAVECHAT_DETAIL = 3;
        private const int UPDATE_TITLE = 4;
        private const int DELETE_CHAT = 5;
        private const int SEARCH_SAVECHAT_LIST = 6;
        #endregion

        #region params
        /// <summary>
        /// Keys into mParamMap, shared between the request methods and worker.
        /// </summary>
        private const string F_CHAT_ENTITY = "CHAT_ENTITY";
        private const string F_CHAT_ID = "CHAT_ID";
        private const string F_TITLE = "TITLE";
        private const string F_SEARCH_TEXT = "SEARCH_TEXT";
        private const string F_PAGE_ENTITY = "PAGE_ENTITY";
        #endregion

        #region Task Methods
        public void InsertChat(SaveChatEntity entity)
        {
            mCommand = INSERT_CHAT;
            mParamMap.Add(F_CHAT_ENTITY, entity);
            // The parameters are stored before the push, so they are already in place whenever the
            // queued task runs.
            SqliteTaskMgt.getInstance().push(this);
        }

        public void GetSaveChatList(PageEntity page)
        {
            mCommand = GET_SAVECHAT_LIST;
            mParamMap.Add(F_PAGE_ENTITY, page);
            SqliteTaskMgt.getInstance().push(this);
        }

        public void GetSaveChatDetail(string id)
        {
            mCommand = GET_SAVECHAT_DETAIL;
            mParamMap.Add(F_CHAT_ID, id);
            SqliteTaskMgt.getInstance().push(this);
        }

        public void UpdateTitle(string id, string title)
        {
            mCommand = UPDATE_TITLE;
            mParamMap.Add(F_CHAT_ID, id);
            mParamMap.Add(F_TITLE, title);
            SqliteTaskMgt.getInstance().push(this);
        }

        public void DeleteSaveChat(string id)
        {
            mCommand = DELETE_CHAT;
            mParamMap.Add(F_CHAT_ID, id);
            SqliteTaskMgt.getInstance().push(this);
        }

        public void SearchSaveChatList(string searchText, PageEntity page)
        {
            mCommand = SEARCH_SAVECHAT_LIST;
            mParamMap.Add(F_SEARCH_TEXT, searchText);
            mParamMap.Add(F_PAGE_ENTITY, page);
            SqliteTaskMgt.getInstance().push(this);
        }
        #endregion
        // do Work
        public override void worker(object sender, DoWorkEventArgs e)
        {
            // Created before the try, so an exception thrown while opening the database or
            // checking its version is not turned into a result code here.
            SaveChatSqliteData data = new SaveChatSqliteData();
            SqliteResultTO resultTO = new SqliteResultTO();
            // Stays SUCCESS unless a catch block below replaces it. obj receives the data method's
            // return value: an int, a bool or a model.
            resultTO.code = GOExCode.SUCCESS;
            try
            {
                // An mCommand value not listed here leaves obj unassigned while the code stays
                // SUCCESS.
                switch (mCommand)
                {
                    case INSERT_CHAT:
                        resultTO.obj = data.InsertChat(mParamMap[F_CHAT_ENTITY] as SaveChatEntity);
                        break;
                    case GET_SAVECHAT_LIST:
                        // as yields null for a missing or mistyped argument. A null page, or a
                        // null entity on insert, then raises the NullReferenceException caught
                        // below.
                        resultTO.obj = data.GetSaveChatList(mParamMap[F_PAGE_ENTITY] as PageEntity);
                        break;
                    case GET_SAVECHAT_DETAIL:
                        resultTO.obj = data.GetSaveChatDetail(mParamMap[F_CHAT_ID] as string);
                        break;
                    case UPDATE_TITLE:
                        resultTO.obj = data.UpdateTitle(mParamMap[F_CHAT_ID] as string, mParamMap[F_TITLE] as string);
                        break;
                    case DELETE_CHAT:
                        resultTO.obj = data.DeleteSaveChat(mParamMap[F_CHAT_ID] as string);
                        break;
                    case SEARCH_SAVECHAT_LIST:
                        resultTO.obj = data.SearchSaveChatList(mParamMap[F_SEARCH_TEXT] as string, mParamMap[F_PAGE_ENTITY] as PageEntity);
                        break;
                }
            }
            catch (SQLiteException sqlException)
            {
                resultTO.code = GOExCode.ERR_C_SQL;
                resultTO.message = Resources.MSG_ERR_SQL;
                Logger.writeError("SaveChatSqliteTask/worker SQLiteException msg - " + sqlException.Message + ", Source=" + sqlException.Source + ", Command=" + mCommand);
            }
            catch (NullReferenceException nullException)
            {
                // Reported with the same SQL error code and message as an SQLiteException.
                resultTO.code = GOExCode.ERR_C_SQL;
                resultTO.message = Resources.MSG_ERR_SQL;
                Logger.writeError("SaveChatSqliteTask/worker Command=" + mCommand + ", NullReferenceException msg - " + nullException.Message + ", Source=" + nullException.Source);
            }
            finally
            {
                // Closes this run's connection whether or not the operation succeeded.
                data.Close();
            }
            // Reached only when no exception escaped. Other exception types propagate before
            // mResultObject is set.
            mResultObject = resultTO;
        }
    }
}
