/*
 * Stores, reads and deletes messages that failed to send, one row per message in the chat table,
 * through the connection inherited from SqliteData. Values are bound as positional parameters.
 * Insert and delete return SQLite's changed-row count, and the read rebuilds the matching rows as
 * SendMessageEntity objects marked as failed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using GroupOffice.Chat.Worker;
using GroupOffice.Common.Sqlite;
using GroupOffice.Util;

namespace GroupOffice.Chat.Data
{
    class ChatSqliteData : SqliteData
    {
        public int insertSendFailMessage(SendMessageEntity sme, string chatType)
        {
            Logger.writeDebug("ChatSqliteData/insertSendFailMessage cid=" + sme.Cid + ", chatSeq=" + sme.ChatSeq + ", chatType=" + chatType);

            SQLiteCommand cmd = mConnection.CreateCommand();
            // If the table's constraints make a new row collide with an existing one, INSERT OR
            // REPLACE makes SQLite replace the old row instead of raising an error.
            cmd.CommandText = "INSERT OR REPLACE INTO " + SqliteData.TABLE_CHAT + " (cid, chatSeq, chatType, sendUserName, sendUserSeq, message, messageType, createdTime, userImage, attId, attName, clientAttPath, thumbnailPath) "
                + " VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            // The array order must match the column list above, because the ? placeholders are
            // bound by position. messageType is stored as the enum member name.
            foreach (object value in new object[] { sme.Cid, sme.ChatSeq, chatType, sme.SendUserName, sme.SendUserSeq, sme.Message, sme.MessageType.ToString(),
                sme.CreatedTime, sme.UserImage, sme.AttId, sme.AttName, sme.ClientAttPath, sme.ThumnailPath })
            {
                cmd.Parameters.Add(new SQLiteParameter { Value = value });
            }
            return cmd.ExecuteNonQuery();
        }

        public List<SendMessageEntity> getSendFailMessage(string chatSeq, string chatType)
        {
            List<SendMessageEntity> list = new List<SendMessageEntity>();

            SQLiteCommand cmd = mConnection.CreateCommand();
            // chatType only filters the rows here and is not read back into the entity. Rows come
            // back sorted by cid.
            cmd.CommandText = "SELECT cid, chatSeq, sendUserName, sendUserSeq, message, messageType, createdTime, userImage, attId, attName, clientAttPath, thumbnailPath FROM "
                + SqliteData.TABLE_CHAT + " WHERE chatSeq=? AND chatType=? ORDER BY cid";
            cmd.Parameters.Add(new SQLiteParameter { Value = chatSeq });
            cmd.Parameters.Add(new SQLiteParameter { Value = chatType });
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    SendMessageEntity sme = new SendMessageEntity();
                    // The "as string" cast yields null for a NULL column or for a value that
                    // SQLite did not return as text.
                    sme.Cid = reader["cid"] as string;
                    sme.ChatSeq = reader["chatSeq"] as string;
                    sme.SendUserName = reader["sendUserName"] as string;
                    sme.SendUserSeq = reader["sendUserSeq"] as string;
                    sme.Message = reader["message"] as string;
                    // Enum.Parse expects the member name written by insertSendFailMessage. A null
                    // or unknown value throws here, and the list built so far is discarded.
                    sme.MessageType = (SendMessageType)Enum.Parse(typeof(SendMessageType), reader["messageType"] as string);
                    sme.CreatedTime = reader["createdTime"] as string;
                    sme.UserImage = reader["userImage"] as string;
                    sme.AttId = reader["attId"] as string;
                    sme.AttName = reader["attName"] as string;
                    sme.ClientAttPath = reader["clientAttPath"] as string;
                    sme.ThumnailPath = reader["thumbnailPath"] as string;
                    // Every row in this table is a failed send, so the state is set here instead
                    // of being stored.
                    sme.SendState = SendMessageStatus.Fail;
                    list.Add(sme);
                }
            }
            return list;
        }

        public int deleteSendFailMessage(string cid, string chatSeq, string chatType)
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            // All three values must match. The method returns 0 when no row matched.
            cmd.CommandText = "DELETE FROM " + SqliteData.TABLE_CHAT + " WHERE cid=? AND chatSeq=? AND chatType=?";
            cmd.Parameters.Add(new SQLiteParameter { Value = cid });
            cmd.Parameters.Add(new SQLiteParameter { Value = chatSeq });
            cmd.Parameters.Add(new SQLiteParameter { Value = chatType });
            return cmd.ExecuteNonQuery();
        }
    }
}
