/*
 * Builds the bound list for the notice view: ConvertFromTO walks the server's notice records in
 * order and fills one CompositeCollection with NoticeItem entries, inserting a TimeLineItem date
 * header whenever the date changes from the previous record. NoticeItem raises change notification
 * only for isRead, so read state can update in place after binding.
 */
using GroupOffice.Common;
using GroupOffice.Notice.TransObject;
using System.Windows.Data;
using GroupOffice.Util;
using GroupOffice.Common.Server;
using System.Windows;

namespace GroupOffice.Notice.Model
{
    class NoticeModel
    {
        public CompositeCollection Children { get; set; }
        public NoticeModel()
        {
            Children = new CompositeCollection();
        }

        public static NoticeModel ConvertFromTO(NoticeTO nto, string lasttime)
        {
            NoticeModel noticeModel = new NoticeModel();
            string dateTime = "";
            // With a usable lasttime, a first record on that same date gets no new header; a null
            // lasttime or one of five characters or fewer starts with an empty date, so the first
            // record always gets a header. For example, records on dates A, A, B give header A,
            // item, item, header B, item.
            if (lasttime != null && lasttime.Length > 5)
            {
                dateTime = TimeUtil.GetDateFromNoticeTime(lasttime);
            }
            
            foreach (NoticeData data in nto.data)
            {
                if(!dateTime.Equals(TimeUtil.GetDateFromNoticeTime(data.createdAt)))
                {
                    TimeLineItem timeLineItem = new TimeLineItem();
                    timeLineItem.date = TimeUtil.ConvertNoticeTimeLine(data.createdAt);
                    noticeModel.Children.Add(timeLineItem);
                    dateTime = TimeUtil.GetDateFromNoticeTime(data.createdAt);
                }

                NoticeItem noticeItem = new NoticeItem();
                noticeItem.id = data.id;
                noticeItem.createdAt = data.createdAt;

                noticeItem.linkUrl = data.linkUrl;
                // Line breaks are removed so each message displays on one line.
                noticeItem.message = data.message.Replace("\n","");
                // The profile path from the server is made absolute by prefixing the default
                // server URL.
                noticeItem.profile = UrlManager.getDefaultServerURL() + data.profile;
                noticeItem.companyId = data.companyId;
                // Company names are shown only when the group has more than one company.
                if(ApplicationCommonData.data.GroupCompany.GetAllCompaniesCount() > 1)
                {
                    noticeItem.CompanyNameVisibility = Visibility.Visible;
                }
                else
                {
                    noticeItem.CompanyNameVisibility = Visibility.Collapsed;
                }
                noticeItem.companyName = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(data.companyId).CompanyName;
                noticeItem.readAt = data.readAt;
                // A readAt longer than five characters counts as read; null, empty or shorter
                // values count as unread.
                if(data.readAt != null && data.readAt.Length > 5)
                {
                    noticeItem.isRead = true;
                }
                else
                {
                    noticeItem.isRead = false;
                }
                noticeItem.sender = data.sender;
                noticeModel.Children.Add(noticeItem);
            }
            return noticeModel;
        }
    }

    /// <summary>
    /// Date header row placed between notices from different days.
    /// </summary>
    class TimeLineItem
    {
        public string date { get; set; }
    }

    class NoticeItem : DataContextBase
    {
        public string id { get; set; }
        public string sender { get; set; }
        public string profile { get; set; }
        public string message { get; set; }
        public string createdAt { get; set; }
        public string readAt { get; set; }
        public string companyId { get; set; }
        public Visibility CompanyNameVisibility { get; set; }
        public string companyName { get; set; }
        public string linkUrl { get; set; }
        private bool isread;
        /// <summary>
        /// Setting this raises PropertyChanged, so a bound view updates when a notice is marked
        /// read.
        /// </summary>
        public bool isRead
        {
            get { return isread; }
            set
            {
                isread = value;
                OnPropertyChanged("isRead");
            }
        }
    }

    /// <summary>
    /// Has no members.
    /// </summary>
    class EmptyItem
    {
    }
}
