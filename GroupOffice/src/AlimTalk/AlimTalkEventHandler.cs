using System;

namespace GroupOffice.AlimTalk
{
    /// <summary>
    /// 알림톡 목록 다시 읽기 이벤트 (작성/삭제 후 목록 창에 알림)
    /// </summary>
    class AlimTalkEventHandler
    {
        private static AlimTalkEventHandler instance = null;

        /// <summary>
        /// Starting with an empty delegate lets ReloadTalkList raise the event without a null check
        /// when no window is subscribed.
        /// </summary>
        public event Action ReLoadEvent = delegate { };

        /// <summary>
        /// The instance is created on the first call and shared from then on.
        /// </summary>
        public static AlimTalkEventHandler Instance()
        {
            if (instance == null)
            {
                instance = new AlimTalkEventHandler();
            }

            return instance;
        }

        public void ReloadTalkList()
        {
            ReLoadEvent();
        }
    }
}
