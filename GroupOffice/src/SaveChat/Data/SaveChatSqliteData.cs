/*
 * Carries out the SaveChat table's operations over the connection opened by SaveChatSqliteBase:
 * insert, paged listing, detail lookup, title update, delete and text search. Values are bound
 * through positional ? parameters, so each method must add its parameters in the same order as the
 * placeholders in its SQL. Listing and search fill SaveChatListModel items from the same six
 * columns. Insert, update and delete run inside a transaction that is committed before the method
 * returns. Reads convert every column with ToString, so the models hold only strings, and NULL
 * columns become empty strings.
 */
using System.Data;
using System.Data.SQLite;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.SaveChat.Model;
using GroupOffice.Util;

namespace GroupOffice.SaveChat.Data
{
    class SaveChatSqliteData : SaveChatSqliteBase
    {
        /// <summary>
        /// The base constructor has already opened the database and checked its version. This call
        /// reopens it, closing the earlier connection first.
        /// </summary>
        public SaveChatSqliteData()
        {
            SetConnection();
        }

        /// <summary>
        /// Returns the number of inserted rows: 1 on success, or 0 when an SQLiteException is
        /// caught and logged.
        /// </summary>
        public int InsertChat(SaveChatEntity entity)
        {
            Logger.writeDebug("SaveChatSqliteData/InsertChat entity=" + entity);

            int result = 0;
            using (SQLiteTransaction ts = mConnection.BeginTransaction())
            {
                SQLiteCommand cmd = mConnection.CreateCommand();
                // SQLite fills saveAt with the local time as fixed-width text, which sorts in time
                // order as a string. The eight ? placeholders map in turn to the parameters added
                // below.
                string query = "INSERT INTO " + TABLE_SAVE_CHAT + " (chatMember, chatType, chatSeq, saveAt, title, thumbnail , content, host, userid) "
                    +" VALUES(?, ?, ?, strftime('%Y-%m-%dT%H:%M:%S','now','localtime'), ?, ?, ?, ?, ?)";
                cmd.CommandText = query;

                SQLiteParameter chatMember = cmd.CreateParameter();
                SQLiteParameter chatType = cmd.CreateParameter();
                SQLiteParameter chatSeq = cmd.CreateParameter();
                SQLiteParameter title = cmd.CreateParameter();
                SQLiteParameter thumbnail = cmd.CreateParameter();
                SQLiteParameter content = cmd.CreateParameter();
                SQLiteParameter host = cmd.CreateParameter();
                SQLiteParameter userid = cmd.CreateParameter();
                // The add order must match the column list: chatMember, chatType, chatSeq, title,
                // thumbnail, content, host, userid.
                cmd.Parameters.Add(chatMember);
                cmd.Parameters.Add(chatType);
                cmd.Parameters.Add(chatSeq);
                cmd.Parameters.Add(title);
                cmd.Parameters.Add(thumbnail);
                cmd.Parameters.Add(content);
                cmd.Parameters.Add(host);
                cmd.Parameters.Add(userid);
                try
                {
                    chatMember.Value = entity.ChatMember;
                    chatType.Value = entity.ChatType;
                    chatSeq.Value = entity.ChatSeq;
                    title.Value = entity.Title;
                    thumbnail.Value = entity.Thumbnail;
                    content.Value = entity.Content;
                    // host and userid come from the current server URL and the logged-in user, not
                    // from the entity.
                    host.Value = UrlManager.getDefaultServerURL();
                    userid.Value = ApplicationCommonData.data.My.LoginId;

                    result = cmd.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    Logger.writeError("InsertChat insert SQLiteException " + e.Message);
                    Logger.writeError("[params chatMember=" + entity.ChatMember + ", chatType=" + entity.ChatType + ", chatSeq=" + entity.ChatSeq + ", thumbnail=" + entity.Thumbnail
                        + ", title=" + entity.Title + ", content=" + entity.Content + "]");
                }
                // Commit also runs after a caught SQLiteException. In that case nothing was
                // inserted, so there is nothing to commit.
                ts.Commit();
                Logger.writeDebug("SaveChatSqliteData/InsertChat result=" + result);
            }
            return result;
        }

        /// <summary>
        /// Returns one page of saved chats, newest first.
        /// </summary>
        public SaveChatListModel GetSaveChatList(PageEntity page)
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            int count = 0;
            // SQLite's LIMIT a, b skips a rows and returns up to b, so Offset acts as the page
            // size and Page as a zero-based page index. Example: Offset 30 and Page 2 give LIMIT
            // 60, 30, which returns rows 61 to 90.
            string query = "SELECT id, chatType, chatMember, saveAt, title, thumbnail FROM " + TABLE_SAVE_CHAT + " ORDER BY saveAt DESC LIMIT "
                + (page.Offset * page.Page) + ", " + page.Offset;

            Logger.writeDebug("SaveChatSqliteData/GetSaveChatList query=" + query);
            cmd.CommandText = query;

            SaveChatListModel model = new SaveChatListModel();
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    SaveChatListItem item = new SaveChatListItem();
                    // Columns are read by position, so these indexes must follow the SELECT column
                    // order.
                    item.Id = reader.GetValue(0).ToString();
                    item.ChatType = reader.GetValue(1).ToString();
                    item.ChatMember = reader.GetValue(2).ToString();
                    item.SaveAt = reader.GetValue(3).ToString();
                    item.Title = reader.GetValue(4).ToString();
                    item.Thumbnail = reader.GetValue(5).ToString();

                    model.AddItem(item);
                    count++;
                }
            }
            Logger.writeDebug("SaveChatSqliteData/GetSaveChatList complete resultCount=" + count);
            return model;
        }

        /// <summary>
        /// Looks up one saved chat by id. When no row matches, the returned model keeps every
        /// property null.
        /// </summary>
        public SaveChatDetailModel GetSaveChatDetail(string id)
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            int count = 0;
            string query = "SELECT chatSeq, chatType, chatMember, title, content, saveAt FROM " + TABLE_SAVE_CHAT + " WHERE id=?";

            Logger.writeDebug("SaveChatSqliteData/GetSaveChatDetail query=" + query + ", id=" + id);
            cmd.CommandText = query;

            SQLiteParameter chatId = cmd.CreateParameter();
            cmd.Parameters.Add(chatId);
            chatId.Value = id;

            SaveChatDetailModel model = new SaveChatDetailModel();
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                // id is the primary key, so at most one row can match.
                if (reader.Read())
                {
                    model.ChatSeq = reader.GetValue(0).ToString();
                    model.ChatType = reader.GetValue(1).ToString();
                    model.ChatMember = reader.GetValue(2).ToString();
                    model.Title = reader.GetValue(3).ToString();
                    model.Content = reader.GetValue(4).ToString();
                    model.SaveAt = reader.GetValue(5).ToString();
                }
            }
            Logger.writeDebug("SaveChatSqliteData/GetSaveChatDetail complete resultCount=" + count);
            return model;
        }

        /// <summary>
        /// Returns false only when an SQLiteException is raised. An id that matches no row still
        /// returns true, because the affected-row count is not checked.
        /// </summary>
        public bool UpdateTitle(string id, string title)
        {
            Logger.writeDebug("SaveChatSqliteData/UpdateTitle id=" + id + ", title=" + title);

            bool result = true;
            using (SQLiteTransaction ts = mConnection.BeginTransaction())
            {
                SQLiteCommand cmd = mConnection.CreateCommand();
                string query = "UPDATE " + TABLE_SAVE_CHAT + " SET title=? WHERE id=? ";
                cmd.CommandText = query;

                SQLiteParameter chatId = cmd.CreateParameter();
                SQLiteParameter paramTitle = cmd.CreateParameter();
                // Title is added before id to match the placeholder order in the SQL, even though
                // the id parameter was created first.
                cmd.Parameters.Add(paramTitle);
                cmd.Parameters.Add(chatId);
                try
                {
                    chatId.Value = id;
                    paramTitle.Value = title;
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    Logger.writeError("UpdateTitle SQLiteException " + e.Message);
                    Logger.writeError("[params id=" + id + ", title=" + title + "]");
                    result = false;
                }
                ts.Commit();
                Logger.writeDebug("SaveChatSqliteData/UpdateTitle result=" + result);
            }
            return result;
        }

        /// <summary>
        /// Returns the number of rows deleted, which is 0 when the id does not exist. Exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        public int DeleteSaveChat(string id)
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            string query = "DELETE FROM " + TABLE_SAVE_CHAT + " WHERE id=?";

            Logger.writeDebug("SaveChatSqliteData/DeleteSaveChat query=" + query + ", id=" + id);

            SQLiteParameter chatId = cmd.CreateParameter();
            cmd.Parameters.Add(chatId);
            chatId.Value = id;

            int result; 
            using (SQLiteTransaction ts = mConnection.BeginTransaction())
            {
                cmd.CommandText = query;
                result = cmd.ExecuteNonQuery();
                ts.Commit();
                Logger.writeDebug("SaveChatSqliteData/DeleteSaveChat result=" + result);
            }
            return result;
        }

        /// <summary>
        /// Uses the same columns, order and paging as GetSaveChatList, but keeps only rows whose
        /// content, title or chatMember contains the search text.
        /// </summary>
        public SaveChatListModel SearchSaveChatList(string searchText, PageEntity page)
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            int count = 0;
            string query = "SELECT id, chatType, chatMember, saveAt, title, thumbnail FROM " + TABLE_SAVE_CHAT + " WHERE content like ? or title like ?"
                + " or chatMember like ?  ORDER BY saveAt DESC LIMIT "
                + (page.Offset * page.Page) + ", " + page.Offset;

            Logger.writeDebug("SaveChatSqliteData/SearchSaveChatList query=" + query + ", searchText=" + searchText);
            cmd.CommandText = query;

            // The text is wrapped in % for substring matching and bound once for each of the three
            // placeholders. Any % or _ inside the text also acts as a wildcard. An empty text
            // gives "%%", which matches every row where any of the three columns is not NULL.
            // SQLite's default LIKE ignores case for ASCII letters.
            string pattern = "%" + searchText + "%";
            SQLiteParameter contentLike = cmd.CreateParameter();
            SQLiteParameter titleLike = cmd.CreateParameter();
            SQLiteParameter memberLike = cmd.CreateParameter();
            cmd.Parameters.Add(contentLike);
            cmd.Parameters.Add(titleLike);
            cmd.Parameters.Add(memberLike);
            contentLike.Value = pattern;
            titleLike.Value = pattern;
            memberLike.Value = pattern;

            SaveChatListModel model = new SaveChatListModel();
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    SaveChatListItem item = new SaveChatListItem();
                    item.Id = reader.GetValue(0).ToString();
                    item.ChatType = reader.GetValue(1).ToString();
                    item.ChatMember = reader.GetValue(2).ToString();
                    item.SaveAt = reader.GetValue(3).ToString();
                    item.Title = reader.GetValue(4).ToString();
                    item.Thumbnail = reader.GetValue(5).ToString();

                    model.AddItem(item);
                    count++;
                }
            }
            Logger.writeDebug("SaveChatSqliteData/SearchSaveChatList complete resultCount=" + count);
            return model;
        }
    }    
}
