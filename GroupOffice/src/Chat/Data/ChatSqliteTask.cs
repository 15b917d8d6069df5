/*
 * Queues work on failed messages to a shared task manager, which runs it later through worker.
 * Each public method records one command code and its arguments in the inherited parameter map,
 * then pushes the task. worker opens a ChatSqliteData and dispatches on the command. It leaves a
 * SqliteResultTO holding a status code and either a row count or the list of failed messages. Each
 * call overwrites mCommand, so one instance carries one request.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using GroupOffice.Define;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Chat.Data
{
    /// <summary>
    /// 전송 실패한 메시지를 chat 테이블에 보관하고 대화창을 다시 열 때 보여준다.
    /// </summary>
    class ChatSqliteTask : SqliteTask
    {
        /// <summary>
        /// Command codes that tell worker which ChatSqliteData method to run.
        /// </summary>
        private const int INSERT_SEND_FAIL_MESSAGE = 1;
        private const int GET_SEND_FAIL_MESSAGE = 2;
        private const int DELETE_SEND_FAIL_MESSAGE = 3;

        /// <summary>
        /// Keys into mParamMap, shared between the queuing methods and worker.
        /// </summary>
        private const string F_ENTITY = "ENTITY";
        private const string F_CID = "CID";
        private const string F_CHAT_SEQ = "CHAT_SEQ";
        private const string F_CHAT_TYPE = "CHAT_TYPE";

        public void InsertSendFailMessage(SendMessageEntity csi, ChatType chatType)
        {
            mCommand = INSERT_SEND_FAIL_MESSAGE;
            mParamMap.Add(F_ENTITY, csi);
            // The stored chatType is the enum name from ToString, not the description used in
            // window keys. Later reads and deletes must pass the same ChatType to match.
            mParamMap.Add(F_CHAT_TYPE, chatType.ToString());
            // The method returns before the row is written. The outcome appears in mResultObject
            // only after worker has run.
            SqliteTaskMgt.getInstance().push(this);
        }

        public void GetSendFailMessage(string chatSeq, ChatType chatType)
        {
            mCommand = GET_SEND_FAIL_MESSAGE;
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_CHAT_TYPE, chatType.ToString());
            SqliteTaskMgt.getInstance().push(this);
        }

        public void DeleteSendFailMessage(string cid, string chatSeq, ChatType chatType)
        {
            mCommand = DELETE_SEND_FAIL_MESSAGE;
            mParamMap.Add(F_CID, cid);
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_CHAT_TYPE, chatType.ToString());
            SqliteTaskMgt.getInstance().push(this);
        }

        public override void worker(object sender, DoWorkEventArgs e)
        {
            var data = new ChatSqliteData();
            var result = new SqliteResultTO();
            // The result starts as success. An unmatched command leaves it that way, with no obj.
            result.code = GOExCode.SUCCESS;
            try
            {
                switch (mCommand)
                {
                    case INSERT_SEND_FAIL_MESSAGE:
                        result.obj = data.insertSendFailMessage(mParamMap[F_ENTITY] as SendMessageEntity, mParamMap[F_CHAT_TYPE] as string);
                        break;
                    case GET_SEND_FAIL_MESSAGE:
                        // obj holds a List<SendMessageEntity> here but an int row count for the
                        // other two commands, so whoever reads the result must cast according to
                        // the command.
                        result.obj = data.getSendFailMessage(mParamMap[F_CHAT_SEQ] as string, mParamMap[F_CHAT_TYPE] as string);
                        break;
                    case DELETE_SEND_FAIL_MESSAGE:
                        result.obj = data.deleteSendFailMessage(mParamMap[F_CID] as string, mParamMap[F_CHAT_SEQ] as string, mParamMap[F_CHAT_TYPE] as string);
                        break;
                }
            }
            catch (SQLiteException se)
            {
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                Logger.writeError("ChatSqliteTask/worker SQLiteException msg - " + se.Message + ", Source=" + se.Source + ", Command=" + mCommand);
            }
            catch (NullReferenceException ne)
            {
                // A null entity passed to InsertSendFailMessage ends up here and is reported as an
                // SQL error. Other exceptions, such as an Enum.Parse failure while reading, are
                // not caught, and mResultObject is then never set.
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                Logger.writeError("ChatSqliteTask/worker Command=" + mCommand + ", NullReferenceException msg - " + ne.Message + ", Source=" + ne.Source);
            }
            finally
            {
                // This runs on every path, so the connection used for this one command is closed
                // even when an exception escapes.
                data.Close();
            }

            mResultObject = result;
        }
    }
}
