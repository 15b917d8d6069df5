// Stands in for agsXMPP.XmppClientConnection and agsXMPP.sasl of the AG-Software agsXMPP SDK, which no package
// registry serves. Written from GroupOffice's callers (Service/XmppService.cs): log in to the XMPP server with
// SASL PLAIN (Username/Password), bind Resource, start the session, then hand each incoming presence, message
// and iq and each stream error to its event. Only what GroupOffice switches on is done: no TLS, compression,
// account registration, roster or agents request (AutoRoster/AutoAgents are false in GroupOffice, so the
// roster and agent events stay quiet), no automatic presence (AutoPresence is false).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using agsXMPP.protocol.client;
using agsXMPP.protocol.iq.agent;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.iq.roster;
using agsXMPP.sasl;
using agsXMPP.Xml.Dom;

namespace agsXMPP.sasl
{
    /// <summary>
    /// This stub's SaslEventArgs has no members, so an OnSaslStart handler cannot pick or override
    /// the mechanism the way agsXMPP's Auto and Mechanism properties allow; PLAIN is always sent.
    /// </summary>
    public class SaslEventArgs : EventArgs
    {
    }

    public delegate void SaslEventHandler(object sender, SaslEventArgs args);
}

namespace agsXMPP
{
    public class XmppClientConnection : XmppConnection
    {
        private const string ID_BIND = "bind_1";
        private const string ID_SESSION = "sess_1";

        public delegate void RosterHandler(object sender, RosterItem item);
        public delegate void AgentHandler(object sender, Agent agent);

        public event ObjectHandler OnRosterStart = delegate { };
        public event ObjectHandler OnRosterEnd = delegate { };
        public event RosterHandler OnRosterItem = delegate { };
        public event ObjectHandler OnAgentStart = delegate { };
        public event ObjectHandler OnAgentEnd = delegate { };
        public event AgentHandler OnAgentItem = delegate { };
        public event ObjectHandler OnLogin = delegate { };
        public event PresenceHandler OnPresence = delegate { };
        public event MessageHandler OnMessage = delegate { };
        public event IqHandler OnIq = delegate { };
        public event XmppElementHandler OnAuthError = delegate { };
        public event XmppElementHandler OnStreamError = delegate { };
        public event SaslEventHandler OnSaslStart = delegate { };

        private bool mSessionOffered;

        public string Username { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public int Priority { get; set; }
        public bool UseSSL { get; set; }
        public bool UseCompression { get; set; }
        public bool RegisterAccount { get; set; }
        public bool AutoRoster { get; set; }
        public bool AutoPresence { get; set; }
        public bool AutoAgents { get; set; }
        /// <summary>SendMyPresence adds the XEP-0115 caps of the DiscoManager's features</summary>
        public bool EnableCapabilities { get; set; }
        /// <summary>the presence last sent; setting it sends nothing</summary>
        public ShowType Show { get; set; } = ShowType.NONE;
        public string Status { get; set; }

        /// <summary>
        /// Open only starts the socket and the login from the properties already set; agsXMPP also
        /// has Open overloads that take the user name and password, which this stub does not offer.
        /// </summary>
        public void Open()
        {
            SocketConnect();
        }

        public void SendMyPresence()
        {
            Presence p = new Presence(Show, Status, Priority);
            if (EnableCapabilities)
            {
                string s = "client/pc//agsXMPP<" + string.Concat(DiscoManager.Features.OrderBy(f => f, StringComparer.Ordinal).Select(f => f + "<"));
                string ver = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(s)));
                p.mNode.Add(new XElement(XName.Get("c", "http://jabber.org/protocol/caps"), new XAttribute("hash", "sha-1"),
                    new XAttribute("node", "http://www.ag-software.de/agsxmpp"), new XAttribute("ver", ver)));
            }
            Send(p);
        }

        protected override void StreamElement(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "features":
                    if (XmppConnectionState == XmppConnectionState.Connected)
                    {
                        // Only SASL PLAIN is tried here, and a server that does not list it ends
                        // the login as an auth error; agsXMPP can also negotiate other mechanisms
                        // such as DIGEST-MD5.
                        if (!e.Descendants().Any(m => m.Name.LocalName == "mechanism" && m.Value == "PLAIN"))
                        {
                            OnAuthError(this, new Element(e));
                            Close();
                            return;
                        }
                        OnSaslStart(this, new SaslEventArgs());
                        DoChangeXmppConnectionState(XmppConnectionState.Authenticating);
                        string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password));
                        Send("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + plain + "</auth>");
                    }
                    else
                    {
                        mSessionOffered = e.Elements().Any(f => f.Name.LocalName == "session");
                        DoChangeXmppConnectionState(XmppConnectionState.Binding);
                        Send(new Element(new XElement("iq", new XAttribute("type", "set"), new XAttribute("id", ID_BIND),
                            new XElement(XName.Get("bind", "urn:ietf:params:xml:ns:xmpp-bind"),
                                new XElement(XName.Get("resource", "urn:ietf:params:xml:ns:xmpp-bind"), Resource)))));
                    }
                    break;
                case "success":
                    DoChangeXmppConnectionState(XmppConnectionState.Authenticated);
                    mRestartStream = true;
                    break;
                case "failure":
                    OnAuthError(this, new Element(e));
                    Close();
                    break;
                case "error":
                    OnStreamError(this, new Element(e));
                    break;
                case "presence":
                    OnPresence(this, new Presence(e));
                    break;
                case "message":
                    OnMessage(this, new Message(e));
                    break;
                case "iq":
                    IQ iq = new IQ(e);
                    if (iq.Id == ID_BIND || iq.Id == ID_SESSION)
                    {
                        LoginIq(iq);
                    }
                    OnIq(this, iq);
                    break;
            }
        }

        /// <summary>the answers to bind and session: a refused one ends the login as an auth error</summary>
        private void LoginIq(IQ iq)
        {
            if (iq.Type != IqType.result)
            {
                OnAuthError(this, iq);
                Close();
            }
            else if (iq.Id == ID_BIND && mSessionOffered)
            {
                DoChangeXmppConnectionState(XmppConnectionState.StartSession);
                Send("<iq type='set' id='" + ID_SESSION + "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
            }
            else
            {
                DoChangeXmppConnectionState(XmppConnectionState.SessionStarted);
                OnLogin(this);
            }
        }
    }
}
