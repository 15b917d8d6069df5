using GroupOffice.Organization.Model;
using System.Collections.ObjectModel;

namespace GroupOffice.Member.Model
{
    /// <summary>
    /// 그룹 대화 멤버 (isConCreate: 이미 대화에 참여 중인 멤버)
    /// </summary>
    public class GroupViewModel
    {
        public UserInfoModel UserInfo { get; set; }

        public string NameTitle { get; set; }

        /// <summary>
        /// When true, the member is already taking part in the chat.
        /// </summary>
        public bool isConCreate { get; set; }
    }

    /// <summary>
    /// GroupWindow 의 선택 멤버 목록
    /// </summary>
    public class GroupWindowDataContext
    {
        public GroupWindowDataContext()
        {
            // The collection is created here, so bindings see an empty list rather than null until
            // the setter replaces it.
            SelectedGroupCollection = new ObservableCollection<GroupViewModel>();
        }

        public ObservableCollection<GroupViewModel> SelectedGroupCollection { get; set; }
    }
}
