using System.Windows;
using GroupOffice.Service;

namespace GroupOffice
{
    public partial class App : Application
    {
        /** 로그인한 사용자의 XMPP 서비스 */
        public XmppService mXmppService;

        public XmppService GetXmppService(string id)
        {
            if (mXmppService == null)
            {
                mXmppService = new XmppService(id);
            }
            return mXmppService;
        }

        /// <summary>
        /// 로그아웃, 재로그인, 서버 초기화 : XMPP 연결을 끊고 서비스를 버린다.
        /// </summary>
        public void StopXmppService()
        {
            DestroyXmppService();
        }

        /// <summary>
        /// XMPP 로그인 실패 : 서비스를 닫고 버린다. 다음 로그인 때 새로 만든다.
        /// </summary>
        public void DestroyXmppService()
        {
            if (mXmppService != null)
            {
                mXmppService.close();
                mXmppService = null;
            }
        }
    }
}
