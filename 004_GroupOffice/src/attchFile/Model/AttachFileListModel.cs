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
            AttachFileListModel aflm = new AttachFileListModel();
            if (aflto.data == null)
            {
                return aflm;
            }

            if (aflto.data.Count == requestCount)
            {
                aflm.items.Add(new PreAttachFile());
            }

            string beforeTime = "";
            foreach (ChatHistoryData chd in aflto.data)
            {
                if (!TimeUtil.CompareDay(beforeTime, chd.createdAt))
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

        /// <remarks>이미지 목록: TimeLine 없이, 요청한 만큼 왔으면 맨 위에 더보기</remarks>
        public static AttachFileListModel convertModelFromTOForImage(AttachFilListTO aflto, ChatType chatType, string chatSeq, int requestCount, string chatUserSeq)
        {
            AttachFileListModel aflm = new AttachFileListModel();
            if (aflto.data == null)
            {
                return aflm;
            }

            if (aflto.data.Count == requestCount)
            {
                aflm.items.Add(new PreAttachFile());
            }

            foreach (ChatHistoryData chd in aflto.data)
            {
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

    public class AttachFileFileEntity : DataContextBase
    {
        public string attId { get; set; }
        public string attName { get; set; }
        public string attSize { get; set; }
        public string photoSmallFullPath { get; set; }

        private string attFilePathV;
        public string attFilePath
        {
            get { return attFilePathV; }
            set { attFilePathV = value; OnPropertyChanged("attFilePath"); }
        }

        private string uploadSizeV;
        public string uploadSize
        {
            get { return uploadSizeV; }
            set { uploadSizeV = value; OnPropertyChanged("uploadSize"); }
        }

        private string totalSizeV;
        public string totalSize
        {
            get { return totalSizeV; }
            set { totalSizeV = value; OnPropertyChanged("totalSize"); }
        }

        private FileDownUploadStatus uploadStatusV;
        public FileDownUploadStatus uploadStatus
        {
            get { return uploadStatusV; }
            set { uploadStatusV = value; OnPropertyChanged("uploadStatus"); }
        }
    }

    /// <remarks>목록 맨 위의 더보기</remarks>
    public class PreAttachFile
    {
    }
}
