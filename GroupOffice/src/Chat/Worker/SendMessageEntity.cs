/*
 * Carries one queued chat message through ChatSendWorker. The caller fills in the content fields.
 * The worker writes back ChatSeq, AttName, AttId, ThumnailPath, MessageId and SendState as room
 * creation, upload and sending complete.
 */
using GroupOffice.Common;
using GroupOffice.Chat.TransObject;
using GroupOffice.Define;
using GroupOffice.Common.Server;
using GroupOffice.Util;
using GroupOffice.Properties;
using GroupOffice.Chat.Model;

namespace GroupOffice.Chat.Worker
{
    public class SendMessageEntity : BaseEntity
    {
        // client message id
        public string Cid { get; set; }

        // server chat id
        public string ChatSeq { get; set; }

        // server message id
        public string MessageId { get; set; }

        public string SendUserName { get; set; }

        public string SendUserSeq { get; set; }

        public string Message { get; set; }

        public SendMessageType MessageType { get; set; }

        public string CreatedTime { get; set; }

        public string UserImage { get; set; }

        public string AttId { get; set; }

        public string AttName { get; set; }


        public int UploadMax { get; set; }

        public int UploadProgress { get; set; }

        public SendMessageStatus SendState { get; set; }

        public string ClientAttPath { get; set; }

        public string ThumnailPath { get; set; }

        /// <summary>
        /// Declared as object, but ChatSendWorker reads it back as a CreateRoomReqTO holding the
        /// member sequences for room creation.
        /// </summary>
        public object ReqMemberObject { get; set; }
    }
}
