/*
 * Turns chat history, search results, pending sends, live messages and room presence events into
 * ordered lists of view objects held in a CompositeCollection. Each static builder makes a fresh
 * ChatHistoryModel, walks its input in the given order and appends bubbles, day separators, notice
 * lines and paging markers, so the item order follows the data order. A bubble goes on the right
 * or the left depending on GroupCompany.ExistGroupInUser for the sender. It is a file, emoticon or
 * text bubble depending on the message type, the attachment and a lookup in an emoticon XML file.
 * The classes below are the view objects themselves, and only some of their properties raise
 * change notifications.
 */
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.UrlMeta;
using GroupOffice.Util;
using System;
using System.Collections;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Xml;
using System.IO;
using GroupOffice.Chat.Worker;
using GroupOffice.Organization.Model;
using GroupOffice.Define;
using GroupOffice.Properties;
using GroupOffice.Common.Server;
using GroupOffice.Common;
using System.Text.RegularExpressions;

namespace GroupOffice.Chat.Model
{
    /// <summary>
    /// Wraps one list of display items. Callers get a new instance from one of the static builders
    /// rather than filling one by hand.
    /// </summary>
    public class ChatHistoryModel
    {
        /// <summary>
        /// A CompositeCollection accepts objects of unrelated types, which lets one list hold
        /// speech bubbles, NotyLine, TimeLine, PreChatHistory and NextChatHistory together.
        /// </summary>
        public CompositeCollection items { get; set; }
        public ChatHistoryModel()
        {
            items = new CompositeCollection();
        }

        /// <summary>
        /// Builds search hits as flat SearchResult rows, with no day separators or bubbles. A null
        /// data list yields an empty model.
        /// </summary>
        public static ChatHistoryModel convertSearchModelFromTO(ChatHistoryTO chto, ChatType chatType, string chatSeq, int requestCount, string chatUserSeq)
        {
            ChatHistoryModel chmodel = new ChatHistoryModel();
            
            if (chto.data != null)
            {
                foreach (ChatHistoryData chd in chto.data)
                {
                    SearchResult sr = new SearchResult();
                    sr.chatSeq = chatSeq;
                    sr.chatType = chatType;
                    // The search row stores the socially formatted time in createdAt, unlike the
                    // bubbles, which keep the raw server value there.
                    sr.createdAt = TimeUtil.GetSocialTime(chd.createdAt);
                    sr.message = chd.message;
                    sr.messageId = chd.messageId;
                    
                    // Sender name and thumbnail come from the shared user map, not from the
                    // history record. When the lookup yields null, both stay unset and only the
                    // sequence is copied.
                    UserInfoModel um = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[chd.sendUserSeq];
                    if (um != null)
                    {
                        sr.sendUserName = um.Name;
                        sr.userImage = um.Thumbnail;
                    }
                    sr.sendUserSeq = chd.sendUserSeq;
                    
                    chmodel.items.Add(sr);
                }
                // A full page is taken to mean more hits may exist. With requestCount 30 and 30
                // rows returned, a "search" NextChatHistory marker is appended; with 29 rows none
                // is added.
                if(chto.data.Count == requestCount)
                {
                    NextChatHistory next = new NextChatHistory();
                    next.source = "search";
                    next.visible = Visibility.Visible;
                    chmodel.items.Add(next);
                }
            }

            return chmodel;
        }

        /// <summary>
        /// Builds a page of history around an anchor. The arrow decides which paging markers may
        /// appear: center allows both, up only the leading PreChatHistory, down only the trailing
        /// NextChatHistory.
        /// </summary>
        public static ChatHistoryModel convertModelFromRangeTO(ChatHistoryTO chto, ChatType chatType, string chatSeq, int requestCount, string chatUserSeq, ChatHistoryRangeArrow arrow)
        {
            ChatHistoryModel chmodel = new ChatHistoryModel();

            if (chto.data != null)
            {
                // Holds the previous record's raw timestamp so that a day change between
                // consecutive messages can be detected.
                String beforeTime = string.Empty;

                // The marker is added before the loop so that it sits at the top of the list,
                // above the oldest loaded message.
                if (arrow == ChatHistoryRangeArrow.center || arrow == ChatHistoryRangeArrow.up)
                {
                    // 데이터가 있을 경우만 넣기 
                    if (chto.data.Count >= requestCount)
                    {
                        PreChatHistory pre = new PreChatHistory();
                        pre.visible = Visibility.Visible;
                        chmodel.items.Add(pre);
                    }
                }

                foreach (ChatHistoryData chd in chto.data)
                {
                    // The empty check skips the first record, so a page never opens with a
                    // separator. A TimeLine goes in only when two neighbouring records fall on
                    // different days by CompareDay.
                    if(beforeTime != string.Empty && !TimeUtil.CompareDay(beforeTime, chd.createdAt))
                    {
                        TimeLine timeLine = new TimeLine();
                        timeLine.day = TimeUtil.ConvertChatTimeLine(chd.createdAt);
                        timeLine.createdTime = chd.createdAt;
                        chmodel.items.Add(timeLine);
                    }

                    // Updated after the comparison, so each record is compared with the one just
                    // before it.
                    beforeTime = chd.createdAt;

                    // Join, leave and kick-out records become centred notice lines and never
                    // become bubbles, whoever sent them.
                    if (isPresenceMessage(chd))
                    {
                        chmodel.items.Add(GetNotyLine(chd));
                    }
                    else
                    {

                        // The sender's sequence decides the side: accepted by ExistGroupInUser
                        // means a right bubble, anything else a left bubble.
                        if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(chd.sendUserSeq))
                        {
                            chmodel.items.Add(GetRightSpeech(chd, chatType, chatSeq, chatUserSeq));
                        }
                        else
                        {
                            chmodel.items.Add(GetLeftSpeech(chd, chatType, chatSeq, chatUserSeq));
                        }
                    }
                }

                // Here the test is >= rather than ==. A reply larger than requestCount still
                // counts as full, for example 25 rows for a request of 20.
                if (arrow == ChatHistoryRangeArrow.center || arrow == ChatHistoryRangeArrow.down)
                {
                    // 데이터가 있을 경우만 넣기 
                    if (chto.data.Count >= requestCount)
                    {
                        NextChatHistory next = new NextChatHistory();
                        next.source = "history";
                        next.visible = Visibility.Visible;
                        chmodel.items.Add(next);
                    }
                }
            }
           
           
            
            return chmodel;
        }

        /// <summary>
        /// Builds the initial or older-page history view. It can only add a leading PreChatHistory
        /// marker and never a trailing one.
        /// </summary>
        public static ChatHistoryModel convertModelFromTO(ChatHistoryTO chto, ChatType chatType, string chatSeq, int requestCount, string chatUserSeq)
        {
            ChatHistoryModel chmodel = new ChatHistoryModel();

            if (chto.data != null)
            {
                String beforeTime = "";

                // Only an exactly full page adds the marker. With requestCount 20, a reply of 20
                // rows shows it, and 19 or 21 rows do not.
                if (chto.data.Count == requestCount)
                {
                    PreChatHistory pre = new PreChatHistory();
                    pre.visible = Visibility.Visible;
                    chmodel.items.Add(pre);
                }

                foreach (ChatHistoryData chd in chto.data)
                {
                    // Unlike the range builder, the first record is also compared, against an
                    // empty string. Whether the list opens with a day separator therefore depends
                    // on how CompareDay treats an empty value.
                    if(!TimeUtil.CompareDay(beforeTime, chd.createdAt))
                    {
                        TimeLine timeLine = new TimeLine();
                        timeLine.day = TimeUtil.ConvertChatTimeLine(chd.createdAt);
                        timeLine.createdTime = chd.createdAt;
                        chmodel.items.Add(timeLine);
                    }

                    beforeTime = chd.createdAt;

                    if (isPresenceMessage(chd))
                    {
                        chmodel.items.Add(GetNotyLine(chd));
                    }
                    else
                    {
                       
                        if(ApplicationCommonData.data.GroupCompany.ExistGroupInUser(chd.sendUserSeq))
                        {
                            chmodel.items.Add(GetRightSpeech(chd, chatType, chatSeq, chatUserSeq));
                        }
                        else
                        {
                            chmodel.items.Add(GetLeftSpeech(chd, chatType, chatSeq, chatUserSeq));    
                        }
                    }
                }
            }
            
            return chmodel;
        }

        /// <summary>
        /// Builds the notice text for a presence record. It is called only after isPresenceMessage
        /// has confirmed that messageType is non-null and one of the three kinds.
        /// </summary>
        private static Object GetNotyLine(ChatHistoryData chd)
        {
            NotyLine noty = new NotyLine();

            if (chd.messageType.ToUpper().Equals("ROOMJOIN"))
            {
                noty.message = chd.sendUserName + Properties.Resources.LAB_CHAT_ROOMJOIN;
            }
            else if (chd.messageType.ToUpper().Equals("ROOMLEAVE"))
            {
                noty.message = chd.sendUserName + Properties.Resources.LAB_CHAT_ROOMLEAVE;
            }
            else if (chd.messageType.ToUpper().Equals("ROOMKICKOUT"))
            {
                // The kick-out resource is a format string. The kicked user's name fills the first
                // slot and the sender's name the second.
                noty.message = string.Format(Properties.Resources.KICKOUT_TITLE, chd.targetUserName, chd.sendUserName); 
            }

            // createdTime and createdAt both keep the raw server value here. Bubbles instead store
            // a formatted time in createdTime.
            noty.createdTime = chd.createdAt;
            noty.createdAt = chd.createdAt;
            noty.messageId = chd.messageId;


            return noty;
        }
        
        /// <summary>
        /// The comparison ignores case, so "roomjoin" and "RoomJoin" both count. A null messageType
        /// is treated as an ordinary message.
        /// </summary>
        private static bool isPresenceMessage(ChatHistoryData chd)
        {
            bool tOf = false;
            if (chd.messageType != null)
            {
                if (chd.messageType.ToUpper().Equals("ROOMJOIN")
                    || chd.messageType.ToUpper().Equals("ROOMLEAVE")
                    || chd.messageType.ToUpper().Equals("ROOMKICKOUT"))
                {
                    tOf = true;
                }
            }

            return tOf;
        }

        /// <summary>
        /// Deleted files also count as file messages, so they get a file bubble that shows the
        /// deleted state instead of plain text.
        /// </summary>
        private static bool isFileSpeechType(ChatHistoryData chd)
        {
            bool tOf = false;
            if(chd.messageType != null)
            {
                if(chd.messageType.ToUpper().Equals("SENDFILE") || chd.messageType.ToUpper().Equals("DELETEDFILE"))
                {
                    tOf = true;
                }
            }

            return tOf;
        }

        /// <summary>
        /// Builds a bubble for someone else's message. The type is chosen first (file, then
        /// emoticon, then text), and the shared fields are filled on whichever subclass was
        /// created.
        /// </summary>
        private static Object GetLeftSpeech(ChatHistoryData chd, ChatType chatType, string chatSeq, string userSeq)
        {
            LeftTextSpeech lts;

            if (isFileSpeechType(chd))
                    lts = new LeftFileSpeech();
            else
            {
                // A non-file message becomes an emoticon bubble only when its whole text equals an
                // emoticon name from the XML file.
                EmoticonItem emoticonItem = checkEmoticon(chd.message);
                if (emoticonItem != null)
                {
                    lts = new LeftEmoticonSpeech();
                    ((LeftEmoticonSpeech)lts).emoticonFilePath = emoticonItem.filePath;
                }
                else
                {
                    lts = new LeftTextSpeech();
                }
            }

            // Pub-sub chats keep chatConfirm at 0, and readUsers stays the empty table made by the
            // BubbleBase constructor.
            if(chatType != ChatType.pubsub)
            {
                int count;
                // A missing or non-numeric needConfirmCount becomes 0 instead of throwing.
                lts.chatConfirm = int.TryParse(chd.needConfirmCount, out count) ? count : 0;
                lts.readUsers = converFromServerConfirmUsersToLocalReadUsers(chd.confirmUsers);
            }
            
            lts.createdTime = TimeUtil.ConvertChatTime(chd.createdAt);
            lts.createdAt = chd.createdAt;
            lts.message = chd.message;
            lts.messageId = chd.messageId;
            lts.sendUserName = chd.sendUserName;
            lts.sendUserSeq = chd.sendUserSeq;
            // The server image path is made absolute by prefixing the default server URL. The
            // right-hand builder copies the path unchanged.
            lts.userImage = UrlManager.getDefaultServerURL() + chd.userImage;
            lts.messageId = chd.messageId;
            lts.chatSeq = chatSeq;
            lts.chatUserSeq = userSeq;
            lts.chatType = chatType;
            // Records flagged as search hits get a light background so that they stand out in the
            // history.
            lts.bdColor = (chd.isSearchMessage) ? Brushes.WhiteSmoke : Brushes.Transparent;
            // Sender name and picture are hidden in one-to-one and pub-sub chats and shown in
            // every other chat type.
            lts.userInfoVisiblilty = (chatType == ChatType.single || chatType == ChatType.pubsub) ? Visibility.Collapsed : Visibility.Visible ;
            
            // A sent file's attachment metadata is copied, and its state starts as DownloadReady
            // because the file belongs to someone else. The code reads chd.attache without a null
            // check for this message type.
            if (chd.messageType != null && chd.messageType.ToUpper().Equals("SENDFILE"))
            {
                ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                fvo.attId = chd.attache.id;
                fvo.attName = chd.attache.name;
                fvo.attSize = chd.attache.size.ToString();
                fvo.attEncrypt = chd.attache.encrypt;
                fvo.uploadStatus = FileDownUploadStatus.DownloadReady;
                if (chd.attache.thumbSmall != null && !chd.attache.thumbSmall.Equals(""))
                {
                    // A thumbnail URL is built only when the server gave a non-empty small
                    // thumbnail path; otherwise photoSmallFullPath is left unset.
                    fvo.photoSmallFullPath = UrlManager.getDefaultServerURL() + chd.attache.thumbSmall;
                }
                lts.uploadFile = fvo;
            }
            else if (chd.messageType != null && chd.messageType.ToUpper().Equals("DELETEDFILE"))
            {
                ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                // For a deleted file, the message text is used as the file name shown in the
                // bubble.
                fvo.attName = chd.message;
                fvo.uploadStatus = FileDownUploadStatus.Deleted;
                lts.uploadFile = fvo;
            }

            // hasUrl only flags the bubble. Any preview data (ogMetaData) is filled elsewhere.
            if(lts.message != null && StringUtil.hasUrlText(lts.message))
            {
                lts.hasUrl = true;
            }
 
            return lts;
            
        }

        /// <summary>
        /// This mirrors GetLeftSpeech for messages on the user's own side. It differs in three
        /// ways: the file state is Uploaded, userImage is copied without the server prefix, and no
        /// userInfoVisiblilty is set.
        /// </summary>
        private static Object GetRightSpeech(ChatHistoryData chd, ChatType chatType, string chatSeq, string chatUserSeq)
        {
            RightTextSpeech rts;

            if (isFileSpeechType(chd))
                rts = new RightFileSpeech();
            else
            {
                EmoticonItem emoticonItem = checkEmoticon(chd.message);
                if (emoticonItem != null)
                {
                    rts = new RightEmoticonSpeech();
                    ((RightEmoticonSpeech)rts).emoticonFilePath = emoticonItem.filePath;
                }
                else
                {
                    rts = new RightTextSpeech();
                }
            }

            if (chatType != ChatType.pubsub)
            {
                int count;
                rts.chatConfirm = int.TryParse(chd.needConfirmCount, out count) ? count : 0;
                rts.readUsers = converFromServerConfirmUsersToLocalReadUsers(chd.confirmUsers);
            }

            rts.createdTime = TimeUtil.ConvertChatTime(chd.createdAt);
            rts.createdAt = chd.createdAt;
            rts.message = chd.message;
            rts.messageId = chd.messageId;
            rts.sendUserName = chd.sendUserName;
            rts.sendUserSeq = chd.sendUserSeq;
            rts.userImage = chd.userImage;
            rts.messageId = chd.messageId;
            rts.chatSeq = chatSeq;
            rts.chatUserSeq = chatUserSeq;
            rts.chatType = chatType;
            rts.bdColor = (chd.isSearchMessage) ? Brushes.WhiteSmoke : Brushes.Transparent;

            if (chd.messageType != null && chd.messageType.ToUpper().Equals("SENDFILE"))
            {
                ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                fvo.attId = chd.attache.id;
                fvo.attName = chd.attache.name;
                fvo.attSize = chd.attache.size.ToString();
                fvo.attEncrypt = chd.attache.encrypt;
                // A history file on the right side is already on the server, so it is marked
                // Uploaded rather than ready for download.
                fvo.uploadStatus = FileDownUploadStatus.Uploaded;
                if (chd.attache.thumbSmall != null && !chd.attache.thumbSmall.Equals(""))
                {
                    fvo.photoSmallFullPath = UrlManager.getDefaultServerURL() + chd.attache.thumbSmall;
                }
                rts.uploadFile = fvo;
            }
            else if (chd.messageType != null && chd.messageType.ToUpper().Equals("DELETEDFILE"))
            {
                ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                fvo.attName = chd.message;
                fvo.uploadStatus = FileDownUploadStatus.Deleted;
                rts.uploadFile = fvo;
            }

            if(rts.message != null && StringUtil.hasUrlText(rts.message))
            {
                rts.hasUrl = true;
            }
         
            return rts;

        }

        /// <summary>
        /// Turns the server's list of confirming users into a Hashtable keyed by user sequence,
        /// each mapped to "1". A null array gives an empty table.
        /// </summary>
        private static Hashtable converFromServerConfirmUsersToLocalReadUsers(string[] confirmUsers)
        {
            Hashtable readUsers = new Hashtable();
            if (confirmUsers != null)
            {
                foreach (string userSeq in confirmUsers)
                {
                    readUsers.Add(userSeq, "1");
                }
            }

            return readUsers;
        }

        /* 전송 중일때 빌드 */
        public static ChatHistoryModel convertModelFromTO(SendMessageEntity sci, ChatType chatType, string chatSeq, string chatUserSeq)
        {
            // Builds a single right bubble for a message the local user is still sending, using
            // client-side state instead of server data.
            ChatHistoryModel chmodel = new ChatHistoryModel();
            
            RightTextSpeech rts;

            // An attachment is detected from a non-empty local file path. There is no message type
            // to go on at this stage.
            if(sci.ClientAttPath != null && !sci.ClientAttPath.Equals(""))
                rts = new RightFileSpeech();
            else
            {
                rts = new RightTextSpeech();
            }
            
            // This check runs after the file-or-text choice. When the text matches an emoticon, it
            // replaces whichever bubble was made above.
            EmoticonItem emoticonItem = checkEmoticon(sci.Message);
            if (emoticonItem != null)
            {
                rts = new RightEmoticonSpeech();
                ((RightEmoticonSpeech)rts).emoticonFilePath = emoticonItem.filePath;
            }

            // A pending message has no read confirmations yet, so the count starts at 0.
            rts.chatConfirm = 0;
            // The timestamp is the local creation time, not a server time. GetCreateTime is called
            // twice, once for the formatted value and once for the raw one.
            rts.createdTime = TimeUtil.ConvertChatTime(TimeUtil.GetCreateTime());
            rts.createdAt = TimeUtil.GetCreateTime();
            rts.message = sci.Message;
            rts.messageId = sci.MessageId;
            rts.sendUserName = sci.SendUserName;
            rts.sendUserSeq = sci.SendUserSeq;
            rts.userImage = sci.UserImage;
            rts.SendState = sci.SendState;
            // The client-side cid is set only here, which lets this pending bubble be matched to
            // its message later.
            rts.cid = sci.Cid;
            rts.chatUserSeq = chatUserSeq;
            rts.chatSeq = chatSeq;
            rts.chatType = chatType;

            if(sci.ClientAttPath != null && !sci.ClientAttPath.Equals(""))
            {
                ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                fvo.attId = sci.AttId;
                fvo.attName = StringUtil.getFileNameExtractFromPath(sci.ClientAttPath);
                fvo.attFilePath = sci.ClientAttPath;

                /* Thumbnails cache */
                string ext = StringUtil.getExtStringFromPath(sci.ClientAttPath);
                // The extension is lower-cased and tested with Contains for common image types.
                // When it matches, the local file itself serves as the thumbnail before any upload
                // finishes.
                if (ext.ToLower().Contains("gif") || ext.ToLower().Contains("jpg") 
                    || ext.ToLower().Contains("jpeg") || ext.ToLower().Contains("png") || ext.ToLower().Contains("bmp"))
                {
                    fvo.photoSmallFullPath = sci.ClientAttPath;
                }

                // Failed or cancelled sends show UploadFail, and every other state shows
                // Uploading.
                if (sci.SendState == SendMessageStatus.Fail || sci.SendState == SendMessageStatus.Cancel)
                {
                    fvo.uploadStatus = FileDownUploadStatus.UploadFail;
                }
                else
                {
                    fvo.uploadStatus = FileDownUploadStatus.Uploading;
                }

                // Progress and maximum are stored as strings, for example 512 and 2048 become
                // "512" and "2048".
                fvo.uploadSize = sci.UploadProgress.ToString();
                fvo.totalSize = sci.UploadMax.ToString();
                rts.uploadFile = fvo;
            }

            /* URL TEXT Regex 검사 */
            if(rts.message != null && StringUtil.hasUrlText(rts.message))
            {
                rts.hasUrl = true;
            }

            chmodel.items.Add(rts);
            
            return chmodel;
        }

        /* 메세지 보낸 직후 그대로 반영 */
        public static ChatHistoryModel convertChatMessageModelFromTO(ChatMessageTO cmto, ChatType chatType, string chatSeq, string chatUserSeq, int chatMemberCount)
        {
            // Builds one bubble for a chat message received live. The side is chosen from the
            // sender in the same way as for history.
            ChatHistoryModel chmodel = new ChatHistoryModel();

            // 부서와 일치하면. 
            if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmto.from.userSeq))
            {
                RightTextSpeech rts;
                // On the right side the file check comes first, so a message with an attachment
                // never becomes an emoticon bubble.
                if (cmto.file != null)
                    rts = new RightFileSpeech();
                else
                {
                    EmoticonItem emoticonItem = checkEmoticon(cmto.message);
                    if (emoticonItem != null)
                    {
                        rts = new RightEmoticonSpeech();
                        ((RightEmoticonSpeech)rts).emoticonFilePath = emoticonItem.filePath;
                    }
                    else
                    {
                        rts = new RightTextSpeech();
                    }
                }

                // The confirmation count starts at the member count passed in by the caller, not
                // at a value from the message.
                rts.chatConfirm = chatMemberCount;
                rts.createdTime = TimeUtil.ConvertChatTime(TimeUtil.GetCreateTime());
                rts.createdAt = TimeUtil.GetCreateTime();
                rts.message = cmto.message;
                rts.messageId = cmto.messageId;
                rts.sendUserName = cmto.from.userName;
                rts.sendUserSeq = cmto.from.userSeq;
                // For live messages both sides prefix the sender image with the server URL.
                rts.userImage = UrlManager.getDefaultServerURL() + cmto.from.userImg;
                rts.chatUserSeq = chatUserSeq;
                rts.chatSeq = chatSeq;
                rts.chatType = chatType;

                if (cmto.file != null)
                {
                    ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                    fvo.attId = cmto.file.fileId;
                    fvo.attName = cmto.file.fileName;
                    if (cmto.file.filePhotoPath != null && !cmto.file.filePhotoPath.Equals(""))
                    {
                        fvo.photoSmallFullPath = UrlManager.getDefaultServerURL() + cmto.file.filePhotoPath;
                    }
                    // An attachment sent from the user's own side is already on the server, so it
                    // is marked Uploaded.
                    fvo.uploadStatus = FileDownUploadStatus.Uploaded;
                    rts.uploadFile = fvo;
                }

                /* URL TEXT Regex 검사 */
                if(rts.message != null && StringUtil.hasUrlText(rts.message))
                {
                    rts.hasUrl = true;
                }

                chmodel.items.Add(rts);
            }
            else 
            {
                LeftTextSpeech lts;
                if (cmto.file != null)
                    lts = new LeftFileSpeech();
                else
                {
                    lts = new LeftTextSpeech();
                }

                // On the left side the emoticon check runs after the file choice, so a matching
                // text replaces a file bubble as well.
                EmoticonItem emoticonItem = checkEmoticon(cmto.message);
                if (emoticonItem != null)
                {
                    lts = new LeftEmoticonSpeech();
                    ((LeftEmoticonSpeech)lts).emoticonFilePath = emoticonItem.filePath;
                }

                lts.chatConfirm = chatMemberCount;
                lts.createdTime = TimeUtil.ConvertChatTime(TimeUtil.GetCreateTime());
                lts.createdAt = TimeUtil.GetCreateTime();
                lts.message = cmto.message;
                lts.messageId = cmto.messageId;
                lts.sendUserName = cmto.from.userName;
                lts.sendUserSeq = cmto.from.userSeq;
                lts.userImage = UrlManager.getDefaultServerURL() + cmto.from.userImg;
                lts.chatUserSeq = chatUserSeq;
                lts.chatSeq = chatSeq;
                lts.chatType = chatType;
                lts.userInfoVisiblilty = (chatType == ChatType.single || chatType == ChatType.pubsub) ? Visibility.Collapsed : Visibility.Visible ;
                
                if (cmto.file != null)
                {
                    ChatHistoryFileEntity fvo = new ChatHistoryFileEntity();
                    fvo.attId = cmto.file.fileId;
                    fvo.attName = cmto.file.fileName;
                    if (cmto.file.filePhotoPath != null && !cmto.file.filePhotoPath.Equals(""))
                    {
                        fvo.photoSmallFullPath = UrlManager.getDefaultServerURL() + cmto.file.filePhotoPath;
                    }
                    // Someone else's file starts as DownloadReady.
                    fvo.uploadStatus = FileDownUploadStatus.DownloadReady;
                    lts.uploadFile = fvo;
                }

                /* URL TEXT Regex 검사 */
                if (lts.message != null && StringUtil.hasUrlText(lts.message))
                {
                    lts.hasUrl = true;
                }

                chmodel.items.Add(lts);
            }

            return chmodel;
        }

        /// <summary>
        /// Builds one notice line for a live presence event. The subtype is upper-cased before it
        /// is compared with the ChatMessageTO constants.
        /// </summary>
        public static ChatHistoryModel convertChatPresenceModelFromTO(ChatMessageTO cmto)
        {
            ChatHistoryModel chmodel = new ChatHistoryModel();

            NotyLine noty = new NotyLine();

            if (cmto.subtype != null && cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_ROOMJOIN))
            {
                noty.message = cmto.from.userName + Properties.Resources.LAB_CHAT_ROOMJOIN;
            }
            else if (cmto.subtype != null && cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_ROOMLEAVE))
            {
                noty.message = cmto.from.userName + Properties.Resources.LAB_CHAT_ROOMLEAVE;
            }
            else if (cmto.subtype != null && cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_ROOMKICKOUT))
            {
                // The kicked user's name comes from toName and fills the first format slot, and
                // the kicker's name fills the second.
                noty.message = string.Format(Properties.Resources.KICKOUT_TITLE, cmto.toName, cmto.from.userName); 
            }
            else
            {
                // A null or unrecognised subtype falls back to the raw message text.
                noty.message = cmto.message;
            }

            // Live notices are stamped with local time because the message carries no timestamp
            // that is used here.
            noty.createdTime = TimeUtil.GetCreateTime();
            noty.createdAt = TimeUtil.GetCreateTime();
            noty.messageId = cmto.messageId;
            chmodel.items.Add(noty);

            return chmodel;
        }

        /// <summary>
        /// Looks the message up in the emoticon catalogue. The XML file is loaded again on every
        /// call, and a miss returns null.
        /// </summary>
        private static EmoticonItem checkEmoticon(string message)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileUtil.GetApplicationPath()+"/Chat/Emoticon.xml");
            XmlElement xe = doc.DocumentElement;
            // Only "theme" elements directly under the root are searched, and each of their child
            // nodes is treated as one emoticon.
            XmlNodeList xl = xe.SelectNodes("theme");

            foreach (XmlNode emoticonList in xl)
            {
                foreach (XmlNode emoticon in emoticonList.ChildNodes)
                {
                    // Attributes are read by position, not by name. The first attribute is the
                    // text to match exactly, case-sensitively, and the second is the image base
                    // name.
                    if (message == emoticon.Attributes[0].Value)
                    {
                        EmoticonItem emoticonItem = new EmoticonItem();
                        emoticonItem.emoticonName = emoticon.Attributes[0].Value;
                        // The image file name is the second attribute plus ".png", for example
                        // "smile" becomes "smile.png".
                        emoticonItem.fileName = emoticon.Attributes[1].Value + ".png";

                        // FileInfo is used only to turn the application-relative path into a full
                        // path. File existence is not checked.
                        FileInfo fi = new FileInfo(FileUtil.GetApplicationPath()+"/Chat/Image/emoticon/" + emoticonItem.fileName);
                        emoticonItem.filePath = fi.FullName;

                        // The first matching entry wins when several themes share a name.
                        return emoticonItem;
                    }
                }
            }
            
            return null;
        }
        
    }

    /// <summary>
    /// Holds the fields shared by bubbles and notices. Only message raises a change notification;
    /// the other auto-properties do not update a bound view when changed later.
    /// </summary>
    public class BubbleBase : DataContextBase
    {
        public string messageId { get; set; }

        private string messageV;
        public string message
        {
            get { return messageV; }
            set { messageV = value; OnPropertyChanged("message"); }
        }

        /// <summary>
        /// createdTime holds the display form (formatted time, or the raw value in notices), while
        /// createdAt keeps the raw timestamp.
        /// </summary>
        public string createdTime { get; set; }//start
        public string createdAt { get; set; }//real save

        public string chatUserSeq { get; set; }

        public Brush bdColor { get; set; }

        /// <summary>
        /// Keyed by user sequence. The constructor starts it empty, so it is never null even when
        /// no confirmations are filled in.
        /// </summary>
        public Hashtable readUsers { get; set; }

        public BubbleBase()
        {
            readUsers = new Hashtable();
        }
    }


    /* TalkBubble */
    public class LeftTextSpeech : BubbleBase
    {
        /// <summary>
        /// The backing field for chatConfirm, whose setter notifies so that the read count can
        /// change on screen after the bubble is built.
        /// </summary>
        private int chatConfirmV;
        public int chatConfirm
        {
            get { return chatConfirmV; }
            set { chatConfirmV = value; OnPropertyChanged("chatConfirm"); }
        }

        public string sendUserName { get; set; }
        public string sendUserSeq { get; set; }
        public string userImage { get; set; }
        public bool hasUrl { get; set; }
        public OGMeta ogMetaData { get; set; }
        public string chatSeq { get; set; }
        public ChatType chatType { get; set; }

        private bool invalidFiledownload = false;
        /// <summary>
        /// A notifying flag, so a bound view reacts when a download is later marked invalid.
        /// </summary>
        public bool InvalidFiledownload {
            get { return invalidFiledownload; }
            set { invalidFiledownload = value; OnPropertyChanged("InvalidFiledownload"); }
        }
        /// <summary>
        /// Set by the left-bubble builders to hide the sender's details in one-to-one and pub-sub
        /// chats.
        /// </summary>
        public Visibility userInfoVisiblilty { get; set; }

        public Visibility urlPreviewVisibility { get; set; }

        /* File */
        public ChatHistoryFileEntity uploadFile { get; set; }
    }

    /// <summary>
    /// Adds no members. The subclass type alone tells a file bubble apart from a text one.
    /// </summary>
    public class LeftFileSpeech : LeftTextSpeech
    {
        
    }

    /// <summary>
    /// emoticonFilePath holds the full path built by checkEmoticon.
    /// </summary>
    public class LeftEmoticonSpeech : LeftTextSpeech
    {
        public string emoticonFilePath { get; set; }
    }

    /// <summary>
    /// The bubble for the user's own side. Send state and the file entity notify on change, so a
    /// pending bubble can show progress and results.
    /// </summary>
    public class RightTextSpeech : BubbleBase
    {
        /// <summary>
        /// Set only for bubbles built from a pending send.
        /// </summary>
        public string cid { get; set; }
        private int chatConfirmV;
        public int chatConfirm
        {
            get { return chatConfirmV; }
            set { chatConfirmV = value; OnPropertyChanged("chatConfirm"); }
        }
        public string sendUserName { get; set; }
        public string sendUserSeq { get; set; }
        public string userImage { get; set; }
        public bool hasUrl { get; set; }
        public OGMeta ogMetaData { get; set; }

        private SendMessageStatus sendState;
        public SendMessageStatus SendState
        {
            get { return sendState; }
            set { sendState = value; OnPropertyChanged("SendState"); }
        }
       
        public string chatSeq { get; set; }
        public ChatType chatType { get; set; }

        public Visibility urlPreviewVisibility { get; set; }

        /* File */
        private ChatHistoryFileEntity uploadfile;
        /// <summary>
        /// Notifies on assignment, so swapping the file entity refreshes the bound view.
        /// </summary>
        public ChatHistoryFileEntity uploadFile
        {
            get { return uploadfile; }
            set { uploadfile = value; OnPropertyChanged("uploadFile"); }
        }
    }

    /// <summary>
    /// Adds no members. The type alone marks a file bubble on the right side.
    /// </summary>
    public class RightFileSpeech : RightTextSpeech
    {
    }

    public class RightEmoticonSpeech : RightTextSpeech
    {
        public string emoticonFilePath { get; set; }
    }

    /// <summary>
    /// A search row that derives directly from DataContextBase, not from BubbleBase, so it has no
    /// readUsers or background color.
    /// </summary>
    public class SearchResult : DataContextBase
    {
        public string sendUserName { get; set; }
        public string sendUserSeq { get; set; }
        public string userImage { get; set; }
        public string chatSeq { get; set; }
        public ChatType chatType { get; set; }

        public string messageId { get; set; }

        private string messageV;
        public string message
        {
            get { return messageV; }
            set { messageV = value; OnPropertyChanged("message"); }
        }
        public string createdTime { get; set; }
        public string createdAt { get; set; }
    }

    /// <summary>
    /// Reuses BubbleBase fields for a centred notice and adds nothing of its own.
    /// </summary>
    public class NotyLine : BubbleBase
    {
    }

    /// <summary>
    /// A day separator that raises no notifications. day holds the text from ConvertChatTimeLine,
    /// and createdTime the raw timestamp.
    /// </summary>
    public class TimeLine
    {
        public string day { get; set; }
        public string createdTime { get; set; }
    }

    /// <summary>
    /// A paging marker placed at the top of a list when a full page suggests older messages exist.
    /// </summary>
    public class PreChatHistory
    {
        public Visibility visible { get; set; }
    }

    public class NextChatHistory
    {
        /// <summary>
        /// The builders set "search" for search results and "history" for range pages.
        /// </summary>
        public string source { get; set; }
        public Visibility visible { get; set; }
    }
}
