/*
 * Turns a server attachment-list response into an items collection for the file and image list
 * windows. Both public converters go through convertModelFromTO. The file variant inserts a
 * TimeLine header whenever the day changes; the image variant does not. A PreAttachFile "more"
 * marker goes first when the page came back full. Each history entry becomes an AttachFileSpeech
 * holding an AttachFileFileEntity in the download-ready state.
 */
using GroupOffice.AttchFile.TransObject;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Define;
using GroupOffice.Util;
using System.Windows.Data;

namespace GroupOffice.AttchFile.Model
{
    /// <summary>
    /// 채팅방의 첨부 파일/이미지 목록 (AttachFileWindow, AttachImageWindow)
    /// </summary>
    public class AttachFileListModel
    {
        public CompositeCollection items { get; set; }

        public AttachFileListModel()
        {
            items = new CompositeCollection();
        }

        /// <remarks>파일 목록: 날짜가 바뀌면 TimeLine, 요청한 만큼 왔으면 맨 위에 더보기</remarks>
        public static AttachFileListModel convertModelFromTOForFile(AttachFilListTO aflto, ChatType chatType, string chatSeq, int requestCount, string chatUserSeq)
        {
            return convertModelFromTO(aflto, requestCount, chatUserSeq, true);
        }

        /// <remarks>이미지 목록: TimeLine 없이, 요청한 만큼 왔으면 맨 위에 더보기</remarks>
        public static AttachFileListModel convertModelFromTOForImage(AttachFilListTO aflto, ChatType chatType, string chatSeq, int requestCount, string chatUserSeq)
        {
            return convertModelFromTO(aflto, requestCount, chatUserSeq, false);
        }

        private static AttachFileListModel convertModelFromTO(AttachFilListTO aflto, int requestCount, string chatUserSeq, bool withTimeLine)
        {
            AttachFileListModel aflm = new AttachFileListModel();
            // A response without data gives an empty list, with no "more" marker.
            if (aflto.data == null)
            {
                return aflm;
            }

            // A full page means older entries may remain. With requestCount 30, a response of 30
            // entries adds the marker and a response of 12 does not. The test is exact equality,
            // so a response with more entries than requested adds no marker either.
            if (aflto.data.Count == requestCount)
            {
                aflm.items.Add(new PreAttachFile());
            }

            // Each entry is compared with the one before it, so entries created on the same day
            // share one header. For example, two files from one day get a single TimeLine above
            // the first.
            string beforeTime = "";
            foreach (ChatHistoryData chd in aflto.data)
            {
                if (withTimeLine && !TimeUtil.CompareDay(beforeTime, chd.createdAt))
                {
                    TimeLine timeLine = new TimeLine();
                    timeLine.day = TimeUtil.ConvertChatTimeLine(chd.createdAt);
                    timeLine.createdTime = chd.createdAt;
                    aflm.items.Add(timeLine);
                }
                beforeTime = chd.createdAt;
                aflm.items.Add(GetAttachFileSpeech(chd, chatUserSeq));
            }
            return aflm;
        }

        private static AttachFileSpeech GetAttachFileSpeech(ChatHistoryData chd, string chatUserSeq)
        {
            AttachFileSpeech afs = new AttachFileSpeech();
            afs.messageId = chd.messageId;
            afs.createdAt = chd.createdAt;
            afs.createdTime = TimeUtil.ConvertChatTime(chd.createdAt);
            afs.chatUserSeq = chatUserSeq;

            AttachFileFileEntity affe = new AttachFileFileEntity();
            affe.attId = chd.attache.id;
            affe.attName = chd.attache.name;
            affe.attSize = chd.attache.size.ToString();
            affe.uploadStatus = FileDownUploadStatus.DownloadReady;
            // Only entries with a non-empty small thumbnail get a preview path, made by prefixing
            // the default server URL to the thumbnail path; other entries leave it unset.
            if (chd.attache.thumbSmall != null && !chd.attache.thumbSmall.Equals(""))
            {
                affe.photoSmallFullPath = UrlManager.getDefaultServerURL() + chd.attache.thumbSmall;
            }
            afs.uploadFile = affe;
            return afs;
        }
    }

    public class AttachFileSpeech : BubbleBase
    {
        public AttachFileFileEntity uploadFile { get; set; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }
    }

    /// <remarks>첨부 목록의 파일: 대화 말풍선의 첨부파일과 같은 상태 표시</remarks>
    public class AttachFileFileEntity : ChatHistoryFileEntity
    {
    }

    /// <remarks>목록 맨 위의 더보기</remarks>
    public class PreAttachFile
    {
    }
}
