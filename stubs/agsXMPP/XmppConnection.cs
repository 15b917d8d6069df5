// Stands in for agsXMPP.XmppConnection and agsXMPP.net.BaseSocket of the AG-Software agsXMPP SDK, which no
// package registry serves. Written from GroupOffice's callers (Service/XmppService.cs): a plain TCP socket to
// ConnectServer:Port (no TLS: BaseSocket.OnValidateCertificate is never raised), the XML stream read element by
// element on a reader thread, the connection state and the socket/XML events.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using agsXMPP.net;
using agsXMPP.Xml.Dom;

namespace agsXMPP
{
    public enum XmppConnectionState
    {
        /// <summary>
        /// Only the states this login passes through are defined; agsXMPP's enum also has states
        /// for TLS, compression and account registration.
        /// </summary>
        Disconnected, Connecting, Connected, Authenticating, Authenticated, Binding, StartSession, SessionStarted
    }

    public delegate void ObjectHandler(object sender);
    public delegate void XmlHandler(object sender, string xml);
    public delegate void ErrorHandler(object sender, Exception ex);
    public delegate void XmppElementHandler(object sender, Element e);
    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);

    public abstract class XmppConnection
    {
        private readonly object mWriteLock = new object();
        private volatile bool mClosing;
        /// <summary>set by the element handler when the stream must start again (after SASL success)</summary>
        protected bool mRestartStream;

        public event XmlHandler OnReadXml = delegate { };
        public event XmlHandler OnWriteXml = delegate { };
        public event ErrorHandler OnError = delegate { };
        public event ErrorHandler OnSocketError = delegate { };
        public event ObjectHandler OnClose = delegate { };
        public event BaseSocket.OnSocketDataHandler OnReadSocketData = delegate { };
        public event BaseSocket.OnSocketDataHandler OnWriteSocketData = delegate { };
        public event XmppConnectionStateHandler OnXmppConnectionStateChanged = delegate { };

        protected XmppConnection()
        {
            ClientSocket = new BaseSocket();
            ClientSocket.OnReceive += (sender, data, count) => OnReadSocketData(this, data, count);
            ClientSocket.OnSend += (sender, data, count) => OnWriteSocketData(this, data, count);
        }

        public SocketConnectionType SocketConnectionType { get; set; }
        public string ConnectServer { get; set; }
        public string Server { get; set; }
        public int Port { get; set; } = 5222;
        /// <summary>no SRV lookup is done: ConnectServer is always used</summary>
        public bool AutoResolveConnectServer { get; set; }
        public XmppConnectionState XmppConnectionState { get; private set; }
        public BaseSocket ClientSocket { get; private set; }

        protected void DoChangeXmppConnectionState(XmppConnectionState state)
        {
            XmppConnectionState = state;
            OnXmppConnectionStateChanged(this, state);
        }

        /// <summary>connects and reads the stream on a new thread; the subclass handles each element</summary>
        protected void SocketConnect()
        {
            mClosing = false;
            DoChangeXmppConnectionState(XmppConnectionState.Connecting);
            Thread reader = new Thread(ReadStream);
            reader.IsBackground = true;
            reader.Start();
        }

        protected abstract void StreamElement(XElement e);

        private void ReadStream()
        {
            try
            {
                ClientSocket.Connect(ConnectServer, Port);
            }
            catch (Exception ex)
            {
                DoChangeXmppConnectionState(XmppConnectionState.Disconnected);
                OnSocketError(this, ex);
                return;
            }
            DoChangeXmppConnectionState(XmppConnectionState.Connected);
            try
            {
                do
                {
                    mRestartStream = false;
                    Send("<?xml version='1.0'?><stream:stream to='" + Server + "' version='1.0' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'>");
                    XmlReader reader = XmlReader.Create(ClientSocket, new XmlReaderSettings { CloseInput = false });
                    reader.MoveToContent();
                    while (!mRestartStream && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            XElement e = ReadElement(reader);
                            OnReadXml(this, e.ToString(SaveOptions.DisableFormatting));
                            StreamElement(e);
                        }
                    }
                }
                while (mRestartStream);
            }
            catch (Exception ex) when (!mClosing && !ClientSocket.Eof)
            {
                if (ex is IOException || ex is SocketException)
                {
                    OnSocketError(this, ex);
                }
                else
                {
                    OnError(this, ex);
                }
            }
            catch (Exception)
            {
            }
            Disconnect();
        }

        /// <summary>reads the element the reader is on, without reading past its end (the stream stays open)</summary>
        private static XElement ReadElement(XmlReader reader)
        {
            XElement e = new XElement(XName.Get(reader.LocalName, reader.NamespaceURI));
            while (reader.MoveToNextAttribute())
            {
                if (reader.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                {
                    e.SetAttributeValue(XName.Get(reader.LocalName, reader.NamespaceURI), reader.Value);
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return e;
            }
            while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    e.Add(ReadElement(reader));
                }
                else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    e.Add(new XText(reader.Value));
                }
            }
            return e;
        }

        public void Send(string xml)
        {
            lock (mWriteLock)
            {
                OnWriteXml(this, xml);
                byte[] data = Encoding.UTF8.GetBytes(xml);
                ClientSocket.Write(data, 0, data.Length);
            }
        }

        public virtual void Send(Element e)
        {
            Send(e.ToString());
        }

        public virtual void Close()
        {
            if (XmppConnectionState == XmppConnectionState.Disconnected)
            {
                return;
            }
            mClosing = true;
            try
            {
                Send("</stream:stream>");
            }
            catch (Exception)
            {
            }
            Disconnect();
        }

        private void Disconnect()
        {
            lock (mWriteLock)
            {
                if (XmppConnectionState == XmppConnectionState.Disconnected)
                {
                    return;
                }
                mClosing = true;
                ClientSocket.Disconnect();
                DoChangeXmppConnectionState(XmppConnectionState.Disconnected);
            }
            OnClose(this);
        }
    }
}

namespace agsXMPP.net
{
    /// <summary>
    /// Only Direct is defined, whereas agsXMPP also offers HTTP polling and BOSH connections.
    /// </summary>
    public enum SocketConnectionType { Direct }

    /// <summary>the TCP connection, as the stream the XML is read from and written to</summary>
    public class BaseSocket : Stream
    {
        public delegate void OnSocketDataHandler(object sender, byte[] data, int count);

        public event RemoteCertificateValidationCallback OnValidateCertificate;
        internal event OnSocketDataHandler OnReceive = delegate { };
        internal event OnSocketDataHandler OnSend = delegate { };

        private TcpClient mClient;
        private NetworkStream mStream;

        /// <summary>the peer closed the connection</summary>
        internal bool Eof { get; private set; }

        internal void Connect(string host, int port)
        {
            Eof = false;
            mClient = new TcpClient();
            mClient.Connect(host, port);
            mStream = mClient.GetStream();
        }

        internal void Disconnect()
        {
            if (mClient != null)
            {
                mClient.Close();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = mStream.Read(buffer, offset, count);
            Eof = read == 0;
            byte[] data = new byte[read];
            Array.Copy(buffer, offset, data, 0, read);
            OnReceive(this, data, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mStream.Write(buffer, offset, count);
            OnSend(this, buffer, count);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { mStream.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
