/*
 * Keeps one XMPP client connection for the signed-in user and turns its traffic into application
 * events. XmppService builds and configures the connection, hooks its callbacks and raises
 * connection results and close notices to subscribers. Incoming chat, notice and presence items
 * are handed to a BackgroundWorker through ReportProgress, and eventChangeHandler dispatches them
 * on the worker's progress context. XmppConnectionManager runs the worker's DoWork loop, which
 * every couple of seconds switches presence between away and online by idle time and lock state
 * and reports a disconnect. StartXmppEvent must run for that loop and for the progress dispatch to
 * happen.
 */
using GroupOffice.Common;
using GroupOffice.Main;
using GroupOffice.Organization.Model;
using GroupOffice.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using agsXMPP;
using agsXMPP.net;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.agent;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.iq.roster;
using agsXMPP.sasl;
using agsXMPP.Xml.Dom;
using GroupOffice.Chat.TransObject;
using GroupOffice.Main.Status;
using GroupOffice.Service.TransObject;

namespace GroupOffice.Service
{
    /// <summary>
    /// Owns the connection and the event worker; one instance serves one user name, kept for
    /// rebuilding the connection in open().
    /// </summary>
    public class XmppService
    {
        /// <summary>
        /// Replaced by a new instance in open() when null, and set to null by XmppCon_OnError.
        /// </summary>
        private XmppClientConnection XmppCon;

        private DiscoManager discoManager;

        /// <summary>
        /// Holds its own reference to the connection, so open() must update
        /// serviceWorker.connection whenever XmppCon is rebuilt.
        /// </summary>
        private XmppConnectionManager serviceWorker;

        public ChatMessageDispatcher chatMessageDispatcher = new ChatMessageDispatcher();

        private String mUserName;

        /// <summary>
        /// Its DoWork runs the manager's polling loop, and its ProgressChanged event is where items
        /// reported from connection callbacks are dispatched.
        /// </summary>
        private BackgroundWorker eventWorker = new BackgroundWorker();

        /// <summary>
        /// Set by XmppCon_OnStreamError on a conflict stream error and cleared by
        /// setXmppConnection; decides which close type is raised when a disconnect is reported.
        /// </summary>
        private bool IsConflict;

        public delegate void NetworkConnectionClose(XmppConnectionCloseType xcct);

        /// <summary>
        /// Initialized with an empty delegate so raising it never needs a null check.
        /// </summary>
        public event NetworkConnectionClose OnNetworkConnectionClose = delegate { };

        public delegate void XmppConnectionEnvent(XmppConnectionResult xcr);

        /// <summary>
        /// Raised with StartSession, ALEADY, AUTH_ERROR or SOCKET_ERROR from open() and the
        /// connection callbacks.
        /// </summary>
        public event XmppConnectionEnvent OnXmppConnectionResult = delegate { };

        public XmppService(String username)
        {
            // The connection must exist before the manager is built, because the manager copies
            // the reference at construction.
            initXmppConnection();
            serviceWorker = new XmppConnectionManager(ref this.XmppCon, this);
            this.mUserName = username;
            setXmppConnection(username);
            // Only wires the worker's handlers; the loop itself starts in StartXmppEvent.
            SetEnventWork();
        }

        public void ClearConnectionDelegate()
        {
            // Drops every subscriber by resetting to an empty delegate rather than null, so later
            // raises stay safe.
            OnXmppConnectionResult = delegate { };
        }

        private void SetEnventWork()
        {
            // Required, because ReportProgress is the only path by which callbacks and the loop
            // pass items to eventChangeHandler.
            eventWorker.WorkerReportsProgress = true;

            eventWorker.DoWork += new DoWorkEventHandler(serviceWorker.eventDoWork);
            eventWorker.ProgressChanged += new ProgressChangedEventHandler(eventChangeHandler);
            eventWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(eventCompleteHandler);
        }

        public void DoReportProgress(int progress, object userState)
        {
            // Lets the manager's loop report a disconnected state through the same progress
            // channel as messages.
            this.eventWorker.ReportProgress(progress, userState);
        }

        private void eventCompleteHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.writeDebug(new String[] { "eventCompleteHandler() RunWorkerCompletedEventArgs=" + e });
        }

        private void eventChangeHandler(object sender, ProgressChangedEventArgs e)
        {
            // Dispatches by exact runtime type of the reported item; a subclass of these types, or
            // any other type, is ignored.
            try
            {
                if (e.UserState.GetType() == typeof(ChatMessageTO))
                {
                    // Chat and notice items are dropped, not queued, while the application is
                    // locked; presence and disconnect items still go through.
                    if (!ApplicationCommonData.data.IsLock)
                    {
                        chatMessageDispatcher.dispatchChatMessageTO(e.UserState as ChatMessageTO);
                    }
                }
                else if (e.UserState.GetType() == typeof(NotiMessageTO))
                {
                    if (!ApplicationCommonData.data.IsLock)
                    {
                        GroupOffice.Main.TaskBarNotiEventHandler.Instance().NotyNotiEvent(e.UserState as NotiMessageTO);
                    }
                }
                else if (e.UserState.GetType() == typeof(Presence))
                {
                    chatMessageDispatcher.dispatchPresence(e.UserState as Presence);
                }
                else if (e.UserState.GetType() == typeof(XmppConnectionState))
                {
                    if (IsConflict)
                    {
                        this.OnNetworkConnectionClose(XmppConnectionCloseType.Conflict);
                    }
                    else
                    {
                        this.OnNetworkConnectionClose(XmppConnectionCloseType.Close);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.writeWarn(new String[] { "eventChangeHandler " + ex.Message + ", StackTrace : " + ex.StackTrace });
            }
        }

        public void open()
        {
            // After XmppCon_OnError the connection is null, so it is rebuilt with handlers and
            // settings, the manager is given the new reference, and it is opened.
            if (XmppCon == null)
            {
                initXmppConnection();
                setXmppConnection(mUserName);
                serviceWorker.connection = XmppCon;
                XmppCon.Open();
                return;
            }
            if (Logger.isInfo())
            {
                Logger.writeInfo(new String[] { "XmppService/open() XmppCon.XmppConnectionState=", XmppCon.XmppConnectionState.ToString() });
            }
            // An existing but disconnected connection is reopened with its current settings,
            // including the earlier resource.
            if (XmppCon.XmppConnectionState == XmppConnectionState.Disconnected)
            {
                XmppCon.Open();
                return;
            }
            // Already connected or logged in: nothing is opened and subscribers get ALEADY. Any
            // other state, such as one still connecting, does nothing.
            if (XmppCon.XmppConnectionState == XmppConnectionState.Authenticated ||
                XmppCon.XmppConnectionState == XmppConnectionState.Connected ||
                XmppCon.XmppConnectionState == XmppConnectionState.SessionStarted)
            {
                this.OnXmppConnectionResult(XmppConnectionResult.ALEADY);
            }

        }

        public void StartXmppEvent()
        {
            // The flag is set before starting, since close() leaves it false and the loop would
            // exit at once.
            serviceWorker.isEvnetWorkLive = true;
            // RunWorkerAsync throws when the worker is already running, so a second call only
            // refreshes the flag.
            if (!eventWorker.IsBusy)
            {
                eventWorker.RunWorkerAsync();
            }
        }

        public void close()
        {
            if (Logger.isInfo())
            {
                Logger.writeInfo(new String[] { "XmppService/close()" });
            }
            // Clearing the flag is what ends the polling loop, on its next check after the current
            // sleep; disposing the worker does not stop DoWork.
            serviceWorker.isEvnetWorkLive = false;
            
            eventWorker.Dispose();
            if (XmppCon != null)
            {
                XmppCon.Close();
            }
        }

        public void sendPresence(Presence p)
        {
            if (Logger.isInfo())
            {
                Logger.writeInfo(new String[] { "XmppService/SendPresence show=" + p.Show + " ,status=" + p.Status });
            }
            // Show and Status are copied onto the connection after sending because the manager's
            // loop reads connection.Show and connection.Status to decide on away, online and smart
            // alarm changes.
            XmppCon.Send(p);
            XmppCon.Show = p.Show;
            XmppCon.Status = p.Status;
        }

        private void initXmppConnection()
        {
            if (Logger.isInfo())
            {
                Logger.writeInfo(new String[] { "XmppService/initXmppConnection()" });
            }
            // Direct socket connection; every callback below is attached to this instance, so a
            // rebuilt connection gets a fresh set.
            XmppCon = new XmppClientConnection();
            XmppCon.SocketConnectionType = SocketConnectionType.Direct;
            XmppCon.OnReadXml += XmppCon_OnReadXml;
            XmppCon.OnWriteXml += XmppCon_OnWriteXml;

            XmppCon.OnRosterStart += XmppCon_OnRosterStart;
            XmppCon.OnRosterEnd += XmppCon_OnRosterEnd;
            XmppCon.OnRosterItem += XmppCon_OnRosterItem;

            XmppCon.OnAgentStart += XmppCon_OnAgentStart;
            XmppCon.OnAgentEnd += XmppCon_OnAgentEnd;
            XmppCon.OnAgentItem += XmppCon_OnAgentItem;

            XmppCon.OnLogin += XmppCon_OnLogin;
            XmppCon.OnClose += XmppCon_OnClose;

            XmppCon.OnError += XmppCon_OnError;
            XmppCon.OnPresence += XmppCon_OnPresence;
            XmppCon.OnMessage += XmppCon_OnMessage;
            XmppCon.OnIq += XmppCon_OnIq;

            XmppCon.OnAuthError += XmppCon_OnAuthError;
            XmppCon.OnSocketError += XmppCon_OnSocketError;
            XmppCon.OnStreamError += XmppCon_OnStreamError;
            XmppCon.OnReadSocketData += ClientSocket_OnReceive;
            XmppCon.OnWriteSocketData += ClientSocket_OnSend;
            ((agsXMPP.XmppConnection)this.XmppCon).ClientSocket.OnValidateCertificate += ClientSocket_OnValidateCertificate;
            XmppCon.OnXmppConnectionStateChanged += XmppCon_OnXmppConnectionStateChanged;
            XmppCon.OnSaslStart += XmppCon_OnSaslStart;
            // The disco manager is tied to this connection instance and is recreated with it.
            discoManager = new agsXMPP.protocol.iq.disco.DiscoManager(this.XmppCon);

        }

        private void setXmppConnection(String username)
        {
            // A fresh connection starts with no conflict recorded, so a later close is reported as
            // a plain Close unless a new conflict stream error arrives.
            this.IsConflict = false;
            String repId = ApplicationCommonData.data.My.RepId;
            Jid jid = new Jid(repId + "@" + ApplicationCommonData.data.Xmpp.XmppDomain);   // 사번@도메인
            XmppCon.ConnectServer = GetServerHost();
            XmppCon.Server = ApplicationCommonData.data.Xmpp.XmppDomain;
            XmppCon.Username = jid.User; // 사번
            // The resource gets a random three-digit suffix from Next(100, 1000), e.g. rep id
            // 12345 and draw 427 give go_pc_12345_427; it is stored in shared data as well as on
            // the connection.
            ApplicationCommonData.data.Xmpp.Resource = "go_pc_" + repId + "_" + new Random().Next(100, 1000).ToString("000");
            // The password is not read from user input but derived from the login id by
            // EncryptRule.encryptChatRule.
            String password = EncryptRule.encryptChatRule(ApplicationCommonData.data.RepUserLoginId);
            XmppCon.Password = password;
            XmppCon.Resource = ApplicationCommonData.data.Xmpp.Resource;

            if (Logger.isInfo())
            {
                Logger.writeInfo(new String[] { "XmppService/setXmppConnection jid=", jid == null ? "" : jid.ToString(), ", Resource=", ApplicationCommonData.data.Xmpp.Resource, ", Port=", ApplicationConfigData.GetConfig().GetXmppPort(), ", ConnectServer=", GetServerHost() });
            }
            XmppCon.Priority = 10;
            // int.Parse throws on a non-numeric configured port, so construction or open() fails
            // in that case.
            XmppCon.Port = int.Parse(ApplicationConfigData.GetConfig().GetXmppPort());
            XmppCon.UseSSL = false;
            // Host resolution is turned off so ConnectServer from GetServerHost is used as given.
            XmppCon.AutoResolveConnectServer = false;
            this.XmppCon.UseCompression = false;
            this.XmppCon.RegisterAccount = false;
            // Roster, presence and agent requests are not sent automatically; XmppCon_OnLogin
            // sends presence itself.
            this.XmppCon.AutoRoster = false;
            this.XmppCon.AutoPresence = false;
            this.XmppCon.AutoAgents = false;
            this.XmppCon.EnableCapabilities = true;

        }

        /// <summary>
        /// Picks the connect host in order: the runtime XMPP host, then the configured XMPP host,
        /// then the general configured host with any port removed.
        /// </summary>
        private String GetServerHost()
        {
            String xmppHost = ApplicationCommonData.data.Xmpp.XmppHost;
            if (StringUtil.isEmpty(xmppHost))
            {
                xmppHost = ApplicationConfigData.GetConfig().GetXmppHost();
                if (StringUtil.isEmpty(xmppHost))
                {
                    // A value of the form name:port splits into two parts and only name is
                    // returned; a value with no colon is returned whole.
                    String[] hosts = ApplicationConfigData.GetConfig().GetHost().Split(':');
                    if (hosts.Count() <= 1)
                    {
                        return ApplicationConfigData.GetConfig().GetHost();
                    }
                    else
                    {
                        return hosts[0];
                    }
                }
                else
                {
                    return xmppHost;
                }
            }
            else
            {
                return xmppHost;
            }
        }

        private void XmppCon_OnReadXml(object sender, string xml)
        {
            Logger.writeDebug(new String[] { "XmppCon_OnReadXml xml=" + xml });
        }

        private void XmppCon_OnWriteXml(object sender, string xml)
        {
            Logger.writeDebug(new String[] { "XmppCon_OnWriteXml xml=" + xml });
        }


        private void XmppCon_OnRosterStart(object sender)
        {
            Logger.writeInfo(new String[] { "XmppCon_OnRosterStart " });
        }

        private void XmppCon_OnRosterEnd(object sender)
        {
            Logger.writeInfo(new String[] { "XmppCon_OnRosterEnd " });
        }

        private void XmppCon_OnRosterItem(object sender, RosterItem item)
        {
            try
            {
                if (Logger.isDebug() && item != null)
                {
                    Logger.writeDebug(new String[] { "XmppCon_OnRosterItem Name=" + item.Name + ", Jid=" + item.Jid + ",GetGroups().Count=" + (item.GetGroups() == null ? 0 : item.GetGroups().Count) + ",item.Subscription=" + item.Subscription });
                }
                // Marks a known user as present in the roster; a null lookup logs a warning, and
                // any exception from the lookup is caught and logged below.
                UserInfoModel userInfo = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.Jid.User];
                if (userInfo != null)
                {
                    userInfo.RoastedFlag = true;
                }
                else
                {
                    Logger.writeWarn(new String[] { "XmppCon_OnRosterItem not user info Jid.User=" + item.Jid.User });
                }

            }
            catch (Exception e)
            {
                Logger.writeError(new String[] { "XmppCon_OnRosterItem Exception " + e.ToString() });
            }
        }

        private void XmppCon_OnAgentStart(object sender)
        {
            Logger.writeDebug(new String[] { "XmppCon_OnAgentStart " });
        }

        private void XmppCon_OnAgentEnd(object sender)
        {
            Logger.writeDebug(new String[] { "XmppCon_OnAgentEnd " });
        }

        private void XmppCon_OnAgentItem(object sender, Agent agent)
        {
            Logger.writeDebug(new String[] { "XmppCon_OnAgentItem " });
        }

        private void XmppCon_OnLogin(object sender)
        {
            // The connection's own presence is always sent on login; the status manager's online
            // presence follows only when the mobile alim flag is off.
            XmppCon.SendMyPresence();
            if (!ApplicationConfigData.GetConfig().GetMobileAlimFlag())
            {
                MyStatusManager.getInstance().sendOnlinePresence(this);
            }
        }

        private void XmppCon_OnClose(object sender)
        {
            Logger.writeInfo(new String[] { "XmppCon_OnClose sender " + (sender == null ? "" : sender.ToString()) });
        }

        private void XmppCon_OnError(object sender, Exception ex)
        {
            Logger.writeError(new String[] { "XmppCon_OnError Exception " + ex.ToString() });
            // Subscribers get SOCKET_ERROR, then the connection is closed and dropped so the next
            // open() builds a new one.
            this.OnXmppConnectionResult(XmppConnectionResult.SOCKET_ERROR);
            XmppCon.Close();
            XmppCon = null;

        }

        private void XmppCon_OnPresence(object sender, Presence pres)
        {
            try
            {
                // Error presences are only logged; all others are passed to the worker and reach
                // chatMessageDispatcher.dispatchPresence.
                if (pres.Type == PresenceType.error)
                {
                    Logger.writeError(new String[] { "XmppCon_OnPresence to=" + pres.To + ",status=" + pres.Status + ",Type=" + pres.Type });
                }
                else
                {
                    if (Logger.isDebug())
                    {
                        Logger.writeDebug(new String[] {
                            "XmppCon_OnPresence from.User=", pres.From.User.ToString(),
                            ",from.Resource=", pres.From.Resource == null ? "" : pres.From.Resource,
                            ",to=", pres.To.ToString(),
                            ",status=", pres.Status,",Type=", pres.Type.ToString()
                            });
                    }

                    eventWorker.ReportProgress(0, pres);
                }
            }
            catch (System.InvalidOperationException e)
            {
                Logger.writeError(new String[] { "XmppCon_OnPresence/InvalidOperationException ", e.Message.ToString() });
            }
            catch (Exception e)
            {
                Logger.writeError(new String[] { "XmppCon_OnPresence/Exception " + e.Message });
            }

        }

        private void XmppCon_OnMessage(object sender, Message msg)
        { 
            try
            {
                if (Logger.isInfo())
                {
                    Logger.writeInfo(new String[] { "XmppCon_OnMessage :: Type=", msg.Type.ToString(), ", From="  , msg.From != null ? msg.From.ToString() : "" , ", To=" , msg.To != null ? msg.To.ToString() : "" ,
                        ", TagName=", msg.TagName != null ? msg.TagName.ToString() : "", ", resource = ",msg.From != null && msg.From.Resource != null ?  msg.From.Resource.ToString() : "" });
                }
                // Chat and headline bodies are parsed as JSON into ChatMessageTO or NotiMessageTO
                // and reported to the worker; other message types are only logged. A body that
                // fails to parse is caught and logged.
                if(msg.Type == MessageType.chat)
                {
                    ChatMessageTO chatTo = ChatMessageTO.DeserializeJson(msg.Body);
                    Logger.writeInfo(new String[] { "XmppCon_OnMessage XmppBody :: " + chatTo.GetLogString() });
                    eventWorker.ReportProgress(0, chatTo);
                }
                else if (msg.Type == MessageType.headline)
                {
                    eventWorker.ReportProgress(0, NotiMessageTO.DeserializeJson(msg.Body));
                }
            }
            catch (Exception e)
            {
                Logger.writeError(new String[] { "XmppCon_OnMessage Exception " + e.Message });
            }

        }

        private void XmppCon_OnIq(object sender, IQ iq)
        {
            try
            {
                if (Logger.isDebug())
                {
                    Logger.writeDebug(new String[] { String.Concat(new object[] { "XmppCon_OnIq Attributes=", iq.Attributes.Values,",Value=", iq.Value, ",Type=", iq.Type, ",Error=", iq.Error, ",From=",iq.From,
                    ",Id=",iq.Id,",Prefix=",iq.Prefix,",Query=",iq.Query,",Session=",iq.Session,",TagName=",iq.TagName,",To=",iq.To }) });
                }
            }
            catch (Exception e)
            {
                Logger.writeError(new String[] { "XmppCon_OnIq Exception " + e.Message });
            }
        }


        private void XmppCon_OnAuthError(object sender, Element e)
        {
            Logger.writeError(new String[] { "XmppCon_OnAuthError Element=",e.ToString() });
            // Only notifies subscribers; the connection is neither closed nor cleared here.
            this.OnXmppConnectionResult(XmppConnectionResult.AUTH_ERROR);
        }

        private void XmppCon_OnSocketError(object sender, Exception ex)
        {
            Logger.writeError(new String[] { "XmppCon_OnSocketError Exception ", ex.ToString() });
            this.OnXmppConnectionResult(XmppConnectionResult.SOCKET_ERROR);
        }

        private void XmppCon_OnStreamError(object sender, Element e)
        {
            try
            {
                Logger.writeError(new String[] { "XmppCon_OnStreamError Element ", e.ToString() });
                // Detects a resource conflict by searching the element's text for a conflict tag;
                // the flag takes effect when the disconnect is later reported.
                if (e.ToString().Contains("<conflict"))
                {
                    this.IsConflict = true;
                }
            }
            catch (Exception ex)
            {
                Logger.writeError(new String[] { "XmppService/XmppCon_OnStreamError Exception " + ex.Message });
            }
        }
        private void ClientSocket_OnReceive(object sender, byte[] data, int count)
        {
            if (Logger.isDebug())
            {
                Logger.writeDebug(new String[] { "ClientSocket_OnReceive " + data });
            }
        }

        private void ClientSocket_OnSend(object sender, byte[] data, int count)
        {
            if (Logger.isDebug())
            {
                Logger.writeDebug(new String[] { "ClientSocket_OnSend " + data });
            }
        }

        private bool ClientSocket_OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (Logger.isDebug())
            {
                Logger.writeDebug(new String[] { "ClientSocket_OnValidateCertificate " });
            }
            // Accepts the server certificate only when the platform reports no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private void XmppCon_OnXmppConnectionStateChanged(object sender, XmppConnectionState state)
        {
            try
            {
                if (Logger.isInfo())
                {
                    Logger.writeInfo(new String[] { "XmppCon_OnXmppConnectionStateChanged ", state.ToString() });
                }
                // Only SessionStarted is forwarded to subscribers; other states are just logged.
                if (state == XmppConnectionState.SessionStarted)
                {
                    this.OnXmppConnectionResult(XmppConnectionResult.StartSession);
                }
            }
            catch (Exception e)
            {
                Logger.writeError(new String[] { "XmppService/XmppCon_OnXmppConnectionStateChanged Exception " + e.Message });
            }
        }

        private void XmppCon_OnSaslStart(object sender, SaslEventArgs args)
        {
            if (Logger.isInfo())
            {
                Logger.writeInfo(new String[] { "XmppCon_OnSaslStart " });
            }
        }
    }

    /// <summary>
    /// Runs on the BackgroundWorker thread and polls the connection and idle time, using the parent
    /// service to report a disconnect.
    /// </summary>
    public class XmppConnectionManager
    {
        internal XmppClientConnection connection;
        private XmppService parent;
        /// <summary>
        /// Counts 100 ms sleeps between checks; at 20 the checks run and it resets, so one cycle is
        /// 21 passes, about 2.1 seconds.
        /// </summary>
        private int EventWorkSleepIndex = 0;
        private int EventWorkSleepCount = 20;
        /// <summary>
        /// Read each pass of the loop; the service sets it, and the loop clears it itself after
        /// reporting a disconnect.
        /// </summary>
        public bool isEvnetWorkLive = true;

        public XmppConnectionManager(ref XmppClientConnection connection, XmppService parent)
        {
            this.connection = connection;
            this.parent = parent;
        }

        public void eventDoWork(object sender, DoWorkEventArgs e)
        {
            while (isEvnetWorkLive)
            {
                try
                {
                    // Every pass sleeps 100 ms; the status checks run only on the pass where the
                    // index has reached the count.
                    if (EventWorkSleepIndex == EventWorkSleepCount)
                    {
                        bool wentAway = false;
                        // A locked application forces away presence unless the connection already
                        // shows away.
                        if (ApplicationCommonData.data.IsLock && connection.Show != ShowType.away)
                        {
                            MyStatusManager.getInstance().sendAwayPresence();
                        }
                        // With the configured idle minutes, e.g. 5, the limit is 60000 × 5 =
                        // 300000 ms; an explicit away that has run past the limit is turned into
                        // an idle away and the messenger may be locked.
                        if (TimeUtil.GetIdleTime() > ((long)60000 * (int.Parse(ApplicationConfigData.GetConfig().GetMobileAlimIdleMin()))) && connection.Show == ShowType.away && MyStatusManager.getInstance().IsExplicitAway() && ApplicationConfigData.GetConfig().GetAwayUseFlag())
                        {
                            MyStatusManager.getInstance().SetExplicitAway(false);
                            lockMessengerIfUseLock();
                        }

                        if (TimeUtil.GetIdleTime() > ((long)60000 * (int.Parse(ApplicationConfigData.GetConfig().GetMobileAlimIdleMin()))))
                        {
                            // Goes away when not already away, or when the smart alarm setting in
                            // the current status text differs from configuration, so the status is
                            // resent with the current setting.
                            if (connection.Show != ShowType.away || isChangeSmartAlarmOn())
                            {
                                if (ApplicationConfigData.GetConfig().GetAwayUseFlag())
                                {
                                    MyStatusManager.getInstance().SetExplicitAway(false);
                                    MyStatusManager.getInstance().sendAwayPresence();
                                    MyStatusChangeEventHandler.getInstance().statusChange(XmppPresenceType.Away);
                                    lockMessengerIfUseLock();
                                    wentAway = true;
                                }
                            }
                        }

                        // Returns to online once input was seen in the last 10 s, but not in the
                        // same pass that just went away, not while locked, and not while away was
                        // chosen explicitly.
                        if (!wentAway && TimeUtil.GetIdleTime() < 10000)
                        {
                            if (connection.Show == ShowType.away || isChangeSmartAlarmOn())
                            {
                                if (!ApplicationCommonData.data.IsLock && !MyStatusManager.getInstance().IsExplicitAway())
                                {
                                    MyStatusManager.getInstance().SetExplicitAway(false);
                                    MyStatusManager.getInstance().sendOnlinePresence();
                                    MyStatusChangeEventHandler.getInstance().statusChange(XmppPresenceType.Online);
                                }
                            }
                        }

                        // A disconnect is reported once through the parent's progress channel,
                        // which raises the close event, and then the loop stops.
                        if (connection.XmppConnectionState == XmppConnectionState.Disconnected)
                        {
                            parent.DoReportProgress(0, XmppConnectionState.Disconnected);
                            isEvnetWorkLive = false;
                        }
                        MyStatusManager.getInstance().checkLastPresenceChange();
                        Logger.writeDebug(new String[] { "XmppConnectionState=" + connection.XmppConnectionState.ToString() });
                        EventWorkSleepIndex = 0;
                    }
                    else
                    {
                        EventWorkSleepIndex++;
                    }
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    Logger.writeError(new string[]{"eventDoWork Exception connection=" + connection + ", parent="+parent+", " + ex.Message });
                    if (connection == null)
                    {
                        parent.DoReportProgress(0, XmppConnectionState.Disconnected);
                        isEvnetWorkLive = false;
                    }
                    Thread.Sleep(1000);
                }
            }
            
        }

        /// <summary>
        /// Locks the messenger only when the lock messenger setting is on.
        /// </summary>
        private void lockMessengerIfUseLock()
        {
            if (ApplicationConfigData.GetConfig().GetLockMessengerFlag())
            {
                MyStatusChangeEventHandler.getInstance().lockMessenger();
            }
        }

        private bool isChangeSmartAlarmOn()
        {
            // True when the on/off value parsed from the connection's status text differs from the
            // configured mobile alim flag mapped to "on" or "off".
            return ! MyStatusManager.getSmartAlarmOnOffFromStatus(connection.Status).Equals(ApplicationConfigData.GetConfig().GetMobileAlimFlag() ? "on" : "off");
        }
    }

}
