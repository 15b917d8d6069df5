// Stands in for the stanza classes of the AG-Software agsXMPP SDK (agsXMPP.protocol.*), which no package
// registry serves. Written from GroupOffice's callers (Service/XmppService.cs, Service/ChatMessageDispatcher.cs):
// presence, message and iq stanzas read from the stream, the presence GroupOffice sends, the roster item
// and agent types of its handlers, and the disco#info answer of DiscoManager.
using System;
using System.Linq;
using System.Xml.Linq;
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.Base
{
    public class Stanza : Element
    {
        internal Stanza(XElement node) : base(node)
        {
        }

        public Jid From
        {
            get { string from = GetAttribute("from"); return from == null ? null : new Jid(from); }
        }

        public Jid To
        {
            get { string to = GetAttribute("to"); return to == null ? null : new Jid(to); }
        }

        public string Id
        {
            get { return GetAttribute("id"); }
        }

        internal static T ParseType<T>(string value, T none)
        {
            return value == null ? none : (T)Enum.Parse(typeof(T), value, true);
        }
    }
}

namespace agsXMPP.protocol.client
{
    using agsXMPP.protocol.Base;

    public enum ShowType { NONE = -1, away, chat, dnd, xa }

    public enum PresenceType { available = -1, subscribe, subscribed, unsubscribe, unsubscribed, unavailable, invisible, error, probe }

    public enum MessageType { normal = -1, error, chat, groupchat, headline }

    public enum IqType { get, set, result, error }

    public delegate void PresenceHandler(object sender, Presence pres);

    public delegate void MessageHandler(object sender, Message msg);

    public delegate void IqHandler(object sender, IQ iq);

    public class Presence : Stanza
    {
        internal Presence(XElement node) : base(node)
        {
        }

        public Presence(ShowType show, string status, int priority) : base(new XElement("presence"))
        {
            if (show != ShowType.NONE)
            {
                mNode.Add(new XElement("show", show.ToString()));
            }
            if (!string.IsNullOrEmpty(status))
            {
                mNode.Add(new XElement("status", status));
            }
            mNode.Add(new XElement("priority", priority));
        }

        public PresenceType Type
        {
            get { return ParseType(GetAttribute("type"), PresenceType.available); }
        }

        public ShowType Show
        {
            get { return ParseType(GetTag("show"), ShowType.NONE); }
        }

        public string Status
        {
            get { return GetTag("status"); }
        }
    }

    public class Message : Stanza
    {
        internal Message(XElement node) : base(node)
        {
        }

        public MessageType Type
        {
            get { return ParseType(GetAttribute("type"), MessageType.normal); }
        }

        public string Body
        {
            get { return GetTag("body"); }
        }
    }

    public class IQ : Stanza
    {
        internal IQ(XElement node) : base(node)
        {
        }

        public IqType Type
        {
            get { return ParseType(GetAttribute("type"), IqType.get); }
        }

        public Element Query
        {
            get { XElement query = Child("query"); return query == null ? null : new Element(query); }
        }

        public Error Error
        {
            get { XElement error = Child("error"); return error == null ? null : new Error(error); }
        }

        public agsXMPP.protocol.iq.session.Session Session
        {
            get { XElement session = Child("session"); return session == null ? null : new agsXMPP.protocol.iq.session.Session(session); }
        }
    }

    public class Error : Element
    {
        internal Error(XElement node) : base(node)
        {
        }
    }
}

namespace agsXMPP.protocol.iq.session
{
    public class Session : Element
    {
        internal Session(XElement node) : base(node)
        {
        }
    }
}

namespace agsXMPP.protocol.iq.roster
{
    public enum SubscriptionType { none, to, from, both, remove }

    public class RosterItem : Element
    {
        internal RosterItem(XElement node) : base(node)
        {
        }

        public string Name
        {
            get { return GetAttribute("name"); }
        }

        public Jid Jid
        {
            get { return new Jid(GetAttribute("jid")); }
        }

        public SubscriptionType Subscription
        {
            get { return agsXMPP.protocol.Base.Stanza.ParseType(GetAttribute("subscription"), SubscriptionType.none); }
        }

        public ElementList GetGroups()
        {
            ElementList groups = new ElementList();
            foreach (XElement group in mNode.Elements().Where(e => e.Name.LocalName == "group"))
            {
                groups.Add(new Element(group));
            }
            return groups;
        }
    }
}

namespace agsXMPP.protocol.iq.agent
{
    public class Agent : Element
    {
        internal Agent(XElement node) : base(node)
        {
        }
    }
}

namespace agsXMPP.protocol.iq.disco
{
    using agsXMPP.protocol.client;

    /// <summary>Answers disco#info requests with the client's identity and features (those its caps announce).</summary>
    public class DiscoManager
    {
        internal const string NS_DISCO_INFO = "http://jabber.org/protocol/disco#info";
        internal static readonly string[] Features = { "http://jabber.org/protocol/caps", NS_DISCO_INFO };

        private readonly XmppClientConnection mConnection;

        public DiscoManager(XmppClientConnection con)
        {
            mConnection = con;
            con.OnIq += OnIq;
        }

        private void OnIq(object sender, IQ iq)
        {
            Element query = iq.Query;
            if (iq.Type != IqType.get || query == null || query.mNode.Name.NamespaceName != NS_DISCO_INFO)
            {
                return;
            }
            XNamespace ns = NS_DISCO_INFO;
            XElement result = new XElement(ns + "query", query.mNode.Attribute("node"),
                new XElement(ns + "identity", new XAttribute("category", "client"), new XAttribute("type", "pc"), new XAttribute("name", "agsXMPP")),
                Features.Select(f => new XElement(ns + "feature", new XAttribute("var", f))));
            mConnection.Send(new Element(new XElement("iq", new XAttribute("type", "result"),
                iq.From == null ? null : new XAttribute("to", iq.From.ToString()),
                new XAttribute("id", iq.Id), result)));
        }
    }
}
