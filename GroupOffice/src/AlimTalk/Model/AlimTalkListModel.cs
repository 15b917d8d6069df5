/*
 * Turns a message-list reply into display items in a CompositeCollection, one item per data entry
 * in reply order. Each creation time is converted with TimeUtil.ConvertAlimTalkDetailTime, and the
 * other fields are copied unchanged.
 */
using GroupOffice.AlimTalk.TransObject;
using GroupOffice.Util;
using System.Windows.Data;

namespace GroupOffice.AlimTalk.Model
{
    class AlimTalkListModel
    {
        public CompositeCollection items { get; set; }

        public AlimTalkListModel()
        {
            items = new CompositeCollection();
        }

        /// <summary>
        /// An empty data list yields a model with an empty items collection.
        /// </summary>
        public static AlimTalkListModel convertModelFromTO(AlimTalkListTO resultTO)
        {
            AlimTalkListModel model = new AlimTalkListModel();

            foreach (AlimTalkListData data in resultTO.data)
            {
                AlimTalkListItem item = new AlimTalkListItem();
                item.messageId = data.messageId;
                item.companyId = data.companyId;
                item.message = data.message;
                // The only field that is reformatted; the converted string is what the list
                // displays.
                item.createdAt = TimeUtil.ConvertAlimTalkDetailTime(data.createdAt);
                item.recipientCount = data.recipientCount;
                item.confirmCount = data.confirmCount;
                model.items.Add(item);
            }

            return model;
        }
    }

    class AlimTalkListItem
    {
        public string messageId { get; set; }
        public string companyId { get; set; }
        public string message { get; set; }
        public string createdAt { get; set; }
        /// <summary>
        /// The counts stay strings as they arrive, so they are displayed as received rather than
        /// used in calculations.
        /// </summary>
        public string recipientCount { get; set; }
        public string confirmCount { get; set; }
    }
}
