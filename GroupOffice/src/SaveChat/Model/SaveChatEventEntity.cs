/*
 * Pairs an action kind, either delete or title update, with an untyped argument object.
 */
namespace GroupOffice.SaveChat.Model
{
    class SaveChatEventEntity
    {
        public enum EventType
        {
            DELETE,
            TITLE_UPDATE
        }

        public EventType Action { get; set; }
        public object Param { get; set; }
    }
}
