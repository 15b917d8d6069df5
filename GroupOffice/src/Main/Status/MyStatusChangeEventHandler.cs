/*
 * Process-wide relay that lets any code request a messenger lock or a presence status change by
 * raising events that subscribers handle.
 */
using GroupOffice.Service.TransObject;

namespace GroupOffice.Main.Status
{
    /// <summary>
    /// 내 상태 변경 이벤트 : 자리비움/온라인 자동 변경, 미사용시 메신저 잠금
    /// </summary>
    public class MyStatusChangeEventHandler
    {
        public delegate void LockMessengerEvent();
        public delegate void StatusChangeEvent(XmppPresenceType status);

        /// <summary>
        /// Empty default delegates let the raise methods run with no subscriber attached.
        /// </summary>
        public event LockMessengerEvent LockMessenger = delegate { };
        public event StatusChangeEvent StatusChange = delegate { };

        private static MyStatusChangeEventHandler instance = null;

        /// <summary>
        /// Created on first call and then reused, so every caller raises events to the same set of
        /// subscribers.
        /// </summary>
        public static MyStatusChangeEventHandler getInstance()
        {
            if (instance == null)
            {
                instance = new MyStatusChangeEventHandler();
            }
            return instance;
        }

        public void lockMessenger()
        {
            LockMessenger();
        }

        public void statusChange(XmppPresenceType status)
        {
            StatusChange(status);
        }
    }
}
