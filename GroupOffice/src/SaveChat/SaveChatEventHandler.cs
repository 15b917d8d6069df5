/*
 * A single shared broadcaster. UpdateTitle and SaveChatDelete each wrap their data in a
 * SaveChatEventEntity with an action type and raise Notify, which subscribers such as open list
 * windows handle.
 */
using GroupOffice.SaveChat.Model;
using System.Collections;

namespace GroupOffice.SaveChat
{
    /// <summary>
    /// 저장된 대화의 제목 변경/삭제를 열려 있는 목록 창에 알린다
    /// </summary>
    class SaveChatEventHandler
    {
        private static SaveChatEventHandler mInstance;

        public delegate void SaveChatEvent(SaveChatEventEntity entity);
        /// <summary>
        /// The empty default delegate lets Notify be raised with no subscribers and no null check.
        /// </summary>
        public event SaveChatEvent Notify = delegate (SaveChatEventEntity entity) { };

        public static SaveChatEventHandler Instance()
        {
            if (mInstance == null)
            {
                mInstance = new SaveChatEventHandler();
            }
            return mInstance;
        }

        public void UpdateTitle(string id, string title)
        {
            // Param is a Hashtable with "id" and "title" for a title update, but the bare id
            // string for a delete, so handlers must read it according to Action.
            Hashtable param = new Hashtable();
            param.Add("id", id);
            param.Add("title", title);

            SaveChatEventEntity entity = new SaveChatEventEntity();
            entity.Action = SaveChatEventEntity.EventType.TITLE_UPDATE;
            entity.Param = param;
            Notify(entity);
        }

        public void SaveChatDelete(string id)
        {
            SaveChatEventEntity entity = new SaveChatEventEntity();
            entity.Action = SaveChatEventEntity.EventType.DELETE;
            entity.Param = id;
            Notify(entity);
        }
    }
}
