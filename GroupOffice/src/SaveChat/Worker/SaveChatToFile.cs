/*
 * Loads a saved chat by id through an asynchronous SQLite task, lets the user choose a text file
 * to write it to, and opens the written file in Notepad. SaveChatFileFromID registers a completion
 * callback and then starts the query. The callback either passes the content and timestamp to
 * SaveChatFile or logs the failure and shows an alert.
 */
using GroupOffice.Chat.TransObject;
using GroupOffice.Common.Sqlite;
using GroupOffice.SaveChat.Data;
using GroupOffice.SaveChat.Model;
using GroupOffice.SaveChat.Worker;
using GroupOffice.Util;
using GroupOffice.Config;

using System.IO;
using System.Windows.Forms;

using System;

namespace GroupOffice.SaveChat.Worker
{
    internal class SaveChatToFile
    {
        public SaveChatToFile() { }

        public void SaveChatFileFromID(string id, System.Windows.Window parent)
        {
            // save file from db String
            SaveChatSqliteTask sct = new SaveChatSqliteTask();
            // The handler is attached before GetSaveChatDetail runs, so it is in place whenever
            // the task raises completion.
            sct.delegateTaskComplete += delegate (object ret)
            {
                SqliteResultTO resultObj = ret as SqliteResultTO;
                if (resultObj.code.Equals(GroupOffice.Common.GOExCode.SUCCESS))
                {
              
                    SaveChatDetailModel result = (SaveChatDetailModel) resultObj.obj;
                    SaveChatFile(result.Content, result.SaveAt);

                }
                else
                {
                    Logger.writeInfo("SaveChatToFile/SaveChatFileFromID fail code=" + resultObj.code + ", message=" + resultObj.message);
                    GOMsgBox.Show(GroupOffice.Properties.Resources.ALERT_SAVECHAT_SAVE_FAIL, parent);
                }

                return;

            };
            sct.GetSaveChatDetail(id);
        }





        public void SaveChatFile(string content, string saveAt)
        {
			// saveAt must match yyyy-MM-ddTHH:mm:ss exactly. Any other form makes ParseExact throw
			// FormatException.
			DateTime saveAtD = DateTime.ParseExact(saveAt, "yyyy-MM-ddTHH:mm:ss", null);

            SaveFileDialog sfdChat = new SaveFileDialog();
            // The suggested name is the timestamp to the minute plus .txt, so seconds are dropped.
            sfdChat.FileName = saveAtD.ToString("yyyyMMddHHmm") + ".txt";
            sfdChat.Filter = "Text Files(*.txt)|*.txt|All(*.*)|*";

            if (sfdChat.ShowDialog() == DialogResult.OK)
            {
                SaveChatFiletoFile(sfdChat.FileName, content);
            }
        }

        private void SaveChatFiletoFile(string filepath, string content)
        {
            // File.CreateText overwrites an existing file, and WriteLine adds a trailing newline
            // after the content.
            using (StreamWriter writer = File.CreateText(filepath))
            {
                writer.WriteLine(content);
            }
            System.Diagnostics.Process.Start("notepad.exe", filepath);
        }


    }
}
