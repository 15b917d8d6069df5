/*
 * Declares the operations of a chat history controller. It loads a user's first page of history,
 * further pages, and pages of a range on either side of an anchor message id. It applies incoming,
 * sent, uploaded and downloaded messages and status changes to the history, and removes a failed
 * send by id. It also saves history to a file or to SQLite and sets a per-chat push alert flag.
 */
using GroupOffice.Chat.Model;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Chat.TransObject;
using System.Collections.Generic;
using GroupOffice.Define;
using GroupOffice.ImageViewer.Entity;

namespace GroupOffice.Chat.Controller
{
    interface IChatHistoryController
    {
        void InitializeChatHistory(string userSeq);

        void MoreChatHistory(string userSeq);
        void RangeChatHistory(ChatHistoryRangeArrow arrow, string criteriaMessageId, string userSeq);
        void RangeChatHistoryNextPage(string userSeq);

        void AddTailChatHistory(ChatHistoryModel chm);
        void UpdateUploadMessage(DownUploadStatusInfo dsif);
        void UpdateSendMessage(SendMessageEntity sci);
        void UpdateDownloadChatHistoryView(string messageId, ChatHistoryFileEntity fileEntity);
        void AddPresenceMessage(ChatMessageTO cmto);
        void AddChatMessage(ChatMessageTO cmto);
        void AddPubsubMessageOnNew(ChatMessageTO cmto);
        void UpdateChatStatus(ChatMessageTO cmto);
        void RemoveSendFailMessage(string cid);

        void SaveChatHistoryFile(string filepath);



        #region Image폴더 제어

        void SaveChatHistoryToSqlite();
                
        /// <summary>
        /// idx is passed by ref, so an implementation can hand back an index alongside the filtered
        /// image list.
        /// </summary>
        List<ImageViewerItem> FilterImageItems(string messageid, ref int idx);
        #endregion
        void SetEachChatAlrimSetting(string userSeq, bool pushSetting);
    }
}
