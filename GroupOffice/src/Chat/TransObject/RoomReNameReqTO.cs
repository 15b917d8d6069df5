/*
 * Rename request body carrying the acting user and the new room name.
 */
using GroupOffice.Common;

namespace GroupOffice.Chat.TransObject
{
    class RoomReNameReqTO : BaseReqTransObject
    {
        public string userSeq { get; set; }
        public string chatRoomName { get; set; }
    }
}
