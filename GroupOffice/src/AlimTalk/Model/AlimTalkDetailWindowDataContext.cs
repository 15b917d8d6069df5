/*
 * Bindable properties, all held as strings, for showing one sent message with its target option,
 * recipient count and confirm count.
 */
namespace GroupOffice.AlimTalk.Model
{
    class AlimTalkDetailWindowDataContext : Common.DataContextBase
    {
        public string MessageId { get; set; }
        public string Message { get; set; }
        public string CreatedAt { get; set; }
        public string TargetOption { get; set; }
        public string RecipientCount { get; set; }
        public string ConfirmCount { get; set; }
    }
}
