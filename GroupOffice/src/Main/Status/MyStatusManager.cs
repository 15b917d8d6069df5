/*
 * Sends the user's own XMPP presence, online or away, with a status text carrying the mobile alarm
 * on/off flag. It remembers the last presence so a failed send can be retried later. sendPresence
 * builds and records the presence under a lock and sends it through checkLastPresenceChange. Later
 * calls to checkLastPresenceChange resend only while the last presence is marked unsent.
 */
using System;
using System.Windows;
using agsXMPP.protocol.client;
using GroupOffice.Common;
using GroupOffice.Service;
using GroupOffice.Util;

namespace GroupOffice.Main.Status
{
    /// <summary>
    /// 내 presence(온라인/자리비움) 전송. status 에 스마트알림(PC 접속중 모바일 알림) on/off 를 담는다.
    /// </summary>
    public class MyStatusManager
    {
        private const string STATUS_SMART_ALARM = "smartalarm:";
        private const int PRIORITY = 10;

        private static MyStatusManager instance = null;

        private readonly object mLock = new object();
        private XmppService mXmppService;
        private bool mExplicitAway = false;
        private Presence mLastPresence;
        private bool mLastPresenceSent = true;

        public static MyStatusManager getInstance()
        {
            if (instance == null)
            {
                instance = new MyStatusManager();
            }
            return instance;
        }

        public static string getSmartAlarmOnOffFromStatus(string status)
        {
            // Returns "on" only when the status contains "smartalarm:on"; null or any other text
            // gives "off".
            return status != null && status.Contains(STATUS_SMART_ALARM + "on") ? "on" : "off";
        }

        public void sendOnlinePresence(XmppService xmppService)
        {
            sendPresence(xmppService, ShowType.NONE);
        }

        public void sendOnlinePresence()
        {
            // Uses the application's own XMPP service; the overload above lets callers pass a
            // service explicitly.
            sendPresence((Application.Current as App).mXmppService, ShowType.NONE);
        }

        public void sendAwayPresence()
        {
            sendPresence((Application.Current as App).mXmppService, ShowType.away);
        }

        /// <summary>사용자가 직접 자리비움을 선택함 (입력이 있어도 온라인으로 바꾸지 않음)</summary>
        public void SetExplicitAway(bool explicitAway)
        {
            mExplicitAway = explicitAway;
        }

        public bool IsExplicitAway()
        {
            return mExplicitAway;
        }

        /// <summary>
        /// 마지막으로 바뀐 presence 가 아직 전송되지 않았으면(전송 실패) 다시 전송한다.
        /// </summary>
        public void checkLastPresenceChange()
        {
            lock (mLock)
            {
                // Returns at once when the last presence already went out or no service has been
                // given yet.
                if (mLastPresenceSent || mXmppService == null)
                {
                    return;
                }
                try
                {
                    mXmppService.sendPresence(mLastPresence);
                    // Marked sent only after the send returns, so on an exception the flag stays
                    // false and the next call retries the same presence.
                    mLastPresenceSent = true;
                }
                catch (Exception e)
                {
                    Logger.writeWarn("MyStatusManager/checkLastPresenceChange Exception " + e.Message);
                }
            }
        }

        private void sendPresence(XmppService xmppService, ShowType show)
        {
            // checkLastPresenceChange takes the same lock again on the same thread, which C# lock
            // allows.
            lock (mLock)
            {
                String smartAlarm = ApplicationConfigData.GetConfig().GetMobileAlimFlag() ? "on" : "off";
                mXmppService = xmppService;
                // The status text is e.g. "smartalarm:on" when the mobile alim flag is set, and
                // the priority is fixed at 10.
                mLastPresence = new Presence(show, STATUS_SMART_ALARM + smartAlarm, PRIORITY);
                mLastPresenceSent = false;
                checkLastPresenceChange();
            }
        }
    }
}
