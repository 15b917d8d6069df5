/*
 * Single shared relay through which notification sources raise XMPP notices, news updates and
 * forbidden-logout requests to whatever subscribed.
 */
namespace GroupOffice.Main
{
    /// <summary>
    /// 작업표시줄 알림 이벤트 : XMPP 알림(NotiMessageTO, ChatMessageTO), 쪽지 개수, 새소식, 권한없음 로그아웃을 MainWindow 에 전달
    /// </summary>
    public class TaskBarNotiEventHandler
    {
        public delegate void TaskBarNotiEvent(object obj);

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscriber does nothing.
        /// </summary>
        public event TaskBarNotiEvent XmppNotify = delegate { };
        public event TaskBarNotiEvent MyNewsUpdate = delegate { };
        public event TaskBarNotiEvent ForbiddenLogout = delegate { };

        private static TaskBarNotiEventHandler instance = null;

        /// <summary>
        /// Created on first call and reused, so senders and subscribers meet on the same instance.
        /// </summary>
        public static TaskBarNotiEventHandler Instance()
        {
            if (instance == null)
            {
                instance = new TaskBarNotiEventHandler();
            }
            return instance;
        }

        public void NotyNotiEvent(object obj)
        {
            XmppNotify(obj);
        }

        public void MyNewUpdateEvent(object obj)
        {
            MyNewsUpdate(obj);
        }

        public void ForbiddenLogoutEvent(object obj)
        {
            ForbiddenLogout(obj);
        }
    }
}
