using GroupOffice.Common;
using GroupOffice.SaveChat.Data;
using GroupOffice.SaveChat.Model;
using GroupOffice.SaveChat.Worker;
using GroupOffice.Util;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Xunit;

namespace GroupOffice.Tests
{
    public class SaveChatTests
    {
        public SaveChatTests()
        {
            // the app creates its data folder at start; the saved-chat database lives there
            Directory.CreateDirectory(FileUtil.GetApplicationDataPath());
            ApplicationCommonData.data.My.LoginId = "tester";
        }

        private static object Run(Action<SaveChatSqliteTask> command)
        {
            return Commands.Sqlite(command);
        }

        // List and search build a SaveChatListModel (a WPF CompositeCollection), which Mono cannot load:
        // the chat is found by its id instead, the first one of a database created anew.
        [Fact]
        public void SavedChatIsStoredReadRetitledAndDeleted()
        {
            // A file left by an earlier run would give the inserted chat an id other than 1.
            File.Delete(FileUtil.GetApplicationDataPath() + "/groupoffice_chat_resource.xdib");
            SaveChatEntity entity = new SaveChatEntity();
            entity.ChatSeq = "77";
            entity.ChatType = "room";
            entity.ChatMember = "홍길동, 김철수";
            entity.Thumbnail = "res:groupchat_thumb";
            entity.Title = "마지막 메세지";
            entity.Content = "[2026-12-10 09:00:01]홍길동 : 안녕하세요\r\n[2026-12-10 09:00:05]김철수 : 자료 보냈어요\r\n";
            // One row is inserted.
            Assert.Equal(1, Run(t => t.InsertChat(entity)));

            SaveChatDetailModel detail = (SaveChatDetailModel)Run(t => t.GetSaveChatDetail("1"));
            Assert.Equal(entity.Content, detail.Content);
            Assert.Equal(entity.ChatMember, detail.ChatMember);
            Assert.Equal(entity.Title, detail.Title);
            // SaveChatToFile names the export after saveAt in this form
            DateTime saveAt = DateTime.ParseExact(detail.SaveAt, "yyyy-MM-ddTHH:mm:ss", null);
            // saveAt is local time, taken when the chat is inserted.
            Assert.True(Math.Abs((DateTime.Now - saveAt).TotalMinutes) < 5);

            Assert.Equal(true, Run(t => t.UpdateTitle("1", "새 제목")));
            Assert.Equal("새 제목", ((SaveChatDetailModel)Run(t => t.GetSaveChatDetail("1"))).Title);

            Assert.Equal(1, Run(t => t.DeleteSaveChat("1")));
            // After the delete, the detail still comes back, but with no content.
            Assert.Null(((SaveChatDetailModel)Run(t => t.GetSaveChatDetail("1"))).Content);
        }

        [Fact]
        public void ExportWritesTheSavedContentAsIs()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            string content = "[2026-12-10 09:00:01]홍길동 : 안녕하세요\r\n[2026-12-10 09:00:05]김철수 : 파일 전송-a.pdf\r\n";
            // This is a private method, so a rename breaks the lookup and leaves write null.
            MethodInfo write = typeof(SaveChatToFile).GetMethod("SaveChatFiletoFile", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                write.Invoke(new SaveChatToFile(), new object[] { path, content });
            }
            catch (TargetInvocationException e) when (e.InnerException is Win32Exception)
            {
                // no notepad here: the file is written before it is opened
            }
            // A line break is added after the content.
            Assert.Equal(content + Environment.NewLine, File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
