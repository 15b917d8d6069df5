// Stands in for agsXMPP.Jid of the AG-Software agsXMPP SDK, which no package registry serves.
// Written from GroupOffice's callers: an XMPP address "user@server/resource" split into its parts.
namespace agsXMPP
{
    public class Jid
    {
        private readonly string mJid;

        public Jid(string jid)
        {
            mJid = jid;
            string rest = jid;
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                Resource = rest.Substring(slash + 1);
                rest = rest.Substring(0, slash);
            }
            int at = rest.IndexOf('@');
            if (at >= 0)
            {
                User = rest.Substring(0, at);
            }
        }

        public string User { get; private set; }

        public string Resource { get; private set; }

        public override string ToString()
        {
            return mJid;
        }
    }
}
