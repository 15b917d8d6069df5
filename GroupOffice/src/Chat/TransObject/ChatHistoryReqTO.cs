/*
 * Request object for chat history, carrying a user sequence, a criteria message id and a size as
 * strings.
 */
using GroupOffice.Define;
using System.Runtime.Serialization.Json;
using GroupOffice.Common;
using GroupOffice.Util;

namespace GroupOffice.Chat.TransObject
{
    class ChatHistoryReqTO : BaseReqTransObject
    {
        public string userSeq { get; set; }
        public string criteriaMessageId { get; set; }
        public string size { get; set; }
    }



}
