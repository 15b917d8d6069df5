/*
 * Provides the HTTP server the tests talk to, plus helpers that wait for the program's
 * asynchronous results. LocalServer listens on a loopback port and writes that address into the
 * application settings. On a background thread it records each request into Requests, then answers
 * with whatever the current Reply function returns. WithLocalServer gives each test instance its
 * own server and closes it on Dispose, which also ends the serving thread. Commands starts a
 * command on a pool thread and blocks until its completion callback delivers a result or thirty
 * seconds pass.
 */
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GroupOffice.Tests
{
    /// <summary>The groupware server's stand-in: an HttpListener on 127.0.0.1 (a free port) that the program's own host
    /// settings point at. It records each request, then answers with what Reply gives for it.</summary>
    internal class LocalServer : IDisposable
    {
        public class Request
        {
            /// <summary>
            /// Method, raw URL with its query, path alone, content type and body as received; Body
            /// is the UTF-8 decoding of Bytes.
            /// </summary>
            public string Method, RawUrl, Path, ContentType, Body;
            public byte[] Bytes;
            public NameValueCollection Query;
            /// <summary>
            /// Parsed from Body as form data on every read.
            /// </summary>
            public NameValueCollection Form { get { return Parse(Body); } }

            /// <summary>
            /// Tests compare this with StartsWith or Equal, so a GET with an empty body ends right
            /// after the newline.
            /// </summary>
            public override string ToString() { return Method + " " + RawUrl + "\n" + Body; }
        }

        public class Response
        {
            public int Status;
            public string ContentType = "application/json";
            public byte[] Body;

            public Response(int status, string json) { Status = status; Body = Encoding.UTF8.GetBytes(json); }
            /// <summary>
            /// Lets Reply return a JSON string directly as a 200 answer.
            /// </summary>
            public static implicit operator Response(string json) { return new Response(200, json); }
            /// <summary>
            /// A byte array becomes a 200 binary answer; the empty JSON body set by the constructor
            /// is replaced.
            /// </summary>
            public static implicit operator Response(byte[] bytes) { return new Response(200, "") { ContentType = "application/octet-stream", Body = bytes }; }
        }

        public readonly string Url;
        public readonly List<Request> Requests = new List<Request>();
        /// <summary>
        /// By default every request gets a JSON body whose code is GOExCode.SUCCESS.
        /// </summary>
        public Func<Request, Response> Reply = (req) => "{\"code\":\"" + GOExCode.SUCCESS + "\"}";
        private readonly HttpListener mListener = new HttpListener();

        public LocalServer(string hostContext = "")
        {
            Url = "http://127.0.0.1:" + FreePort();
            mListener.Prefixes.Add(Url + "/");
            mListener.Start();
            // Background thread, so the loop blocked in GetContext does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
            ApplicationConfigData.GetConfig().SetInitProtocal("http");
            ApplicationConfigData.GetConfig().SetHost(new Uri(Url).Authority);
            ApplicationConfigData.GetConfig().SetHostContext(hostContext);
        }

        /// <summary>
        /// Binding port 0 lets the OS pick an unused port. The probe stops before the number is
        /// returned, so the port is free and nothing listens on it until someone binds it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>serves the replies in turn, the last one repeating</summary>
        public void InTurn(params Response[] replies)
        {
            // With replies A, B the first request gets A (the queue drops to one), and every later
            // one gets B. At least one reply is needed, since Peek on an empty queue throws.
            Queue<Response> queue = new Queue<Response>(replies);
            Reply = (req) => queue.Count > 1 ? queue.Dequeue() : queue.Peek();
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext throw, which ends the Serve loop.
            mListener.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = mListener.GetContext();
                    MemoryStream body = new MemoryStream();
                    // The whole body is read before Reply runs, so Reply sees the complete
                    // request.
                    ctx.Request.InputStream.CopyTo(body);
                    Request req = new Request { Method = ctx.Request.HttpMethod, RawUrl = ctx.Request.RawUrl, Path = ctx.Request.Url.AbsolutePath,
                        Query = Parse(ctx.Request.Url.Query.TrimStart('?')), ContentType = ctx.Request.ContentType, Bytes = body.ToArray() };
                    req.Body = Encoding.UTF8.GetString(req.Bytes);
                    // The request is recorded before Reply runs; the lock guards the list while
                    // this thread adds to it.
                    lock (Requests) { Requests.Add(req); }
                    // An exception thrown here also lands in the catch below and ends the loop, so
                    // later requests get no answer.
                    Response reply = Reply(req);
                    ctx.Response.StatusCode = reply.Status;
                    ctx.Response.ContentType = reply.ContentType;
                    // Setting the length before writing gives the client a Content-Length header
                    // instead of chunked output.
                    ctx.Response.ContentLength64 = reply.Body.Length;
                    ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Splits on '&amp;', then on the first '=' only, turning '+' into a space before
        /// unescaping. Example: "a=1+2%3D&amp;b" gives a = "1 2=" and b = "". An empty string gives
        /// an empty collection.
        /// </summary>
        private static NameValueCollection Parse(string data)
        {
            NameValueCollection nvc = new NameValueCollection();
            foreach (string pair in data.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                nvc.Add(Uri.UnescapeDataString(kv[0].Replace('+', ' ')), kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "");
            }
            return nvc;
        }
    }

    /// <summary>a test class whose every test has its own LocalServer</summary>
    public abstract class WithLocalServer : IDisposable
    {
        /// <summary>
        /// Built in the constructor; xUnit creates a new instance for every test, so each test has
        /// its own listener and port, and the settings point at it.
        /// </summary>
        internal readonly LocalServer mServer;

        protected WithLocalServer(string hostContext = "")
        {
            mServer = new LocalServer(hostContext);
        }

        public void Dispose()
        {
            mServer.Dispose();
        }
    }

    /// <summary>runs the program's asynchronous commands as its windows do and waits for their result</summary>
    internal static class Commands
    {
        /// <summary>starts on a pool thread (no test SynchronizationContext) and waits for what start hands its callback</summary>
        public static T Wait<T>(Action<Action<T>> start)
        {
            T result = default(T);
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Wait() here covers only start returning; the completion may come later on another
            // thread, hence the separate event.
            Task.Run(() => start(r => { result = r; done.Set(); })).Wait();
            // Fails the test after thirty seconds without a callback; result is read only after
            // the event has been set.
            Assert.True(done.Wait(30000), "no completion");
            return result;
        }

        /// <summary>one worker command, until its CommandComplete</summary>
        public static CommandResultTO Run(WorkerBase worker, Action start)
        {
            // CommandComplete is subscribed before start runs, so a command that completes at once
            // is still seen.
            return Wait<CommandResultTO>(done => { worker.CommandComplete += (r) => done(r); start(); });
        }

        /// <summary>one SQLite task command, until its delegateTaskComplete: it must succeed; gives its result object</summary>
        public static object Sqlite<T>(Action<T> start) where T : SqliteTask, new()
        {
            T task = new T();
            // The callback's object is cast to SqliteResultTO; a non-success code fails the test
            // here rather than in the caller.
            SqliteResultTO result = (SqliteResultTO)Wait<object>(done => { task.delegateTaskComplete += (r) => done(r); start(task); });
            Assert.Equal(GOExCode.SUCCESS, result.code);
            return result.obj;
        }
    }
}
