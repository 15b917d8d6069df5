/*
 * Sends HTTP requests for the application on a BackgroundWorker supplied by WorkerBase. Each
 * command method stores its arguments in mParamMap under the F_ keys, sets the command code and
 * starts the worker. excuteCommand then reads the map back and calls the matching request method
 * on the background thread. Every request method attaches the application-wide cookie container
 * and the GO-Agent and user-agent headers, and ends with SetResult, whose CommandResultTO reaches
 * the caller through CommandComplete. Successful responses are handed over as an unread stream,
 * WebExceptionProc turns failures into result codes, and UploadFiles and DownloadFile also push
 * progress through ReportStatus.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Windows;
using GroupOffice.Util;

namespace GroupOffice.Common.Server
{
    public partial class ServerData : WorkerBase
    {
        /// <summary>
        /// Used as the request Content-Type when SetContentType was never called or was given null,
        /// and as the Accept header of the JSON requests.
        /// </summary>
        public static string  CONTENTTYPE_JSON = "application/json;";
        public static string CONTENTTYPE_FORM_URLENCODE = "application/x-www-form-urlencoded";
        public static string CONTENTTYPE_MULTIPARTFORM = "multipart/form-data";

        /// <summary>
        /// Command codes stored in mCommand by initCommand and switched on in excuteCommand.
        /// </summary>
        private const int CMD_POST = 1;
        private const int CMD_GET = 4;
        private const int CMD_DELETE = 5;
        private const int CMD_UPLOADFILE = 2;
        private const int CMD_DOWNLOADFILE = 3;
        private const int CMD_PUT = 6;

        /// <summary>
        /// Keys under which the command methods leave their arguments in mParamMap for
        /// excuteCommand to read on the worker thread.
        /// </summary>
        private const string F_URL = "URL";
        private const string F_DATA = "DATA";
        private const string F_URITEMLATE = "URITEMLATE";
        private const string F_IDICTIONARY_PRAM = "IDICTIONARY_PRAM";
        private const string F_NAMEVALUE_COLLECTION = "NAMEVALUE_COLLECTION";
        private const string F_UPLOAD_FILES = "UPLOAD_FILES";         
        private const string F_DOWONLOADFILEPATH = "DOWONLOADFILEPATH";

        /// <summary>
        /// Bytes read from a file and written to the request per step of UploadFiles; each step may
        /// produce one progress report.
        /// </summary>
        private const int UPLOAD_PACKET_SIZE = 10240;

        /// <summary>
        /// Null means CONTENTTYPE_JSON. A value set here stays for every later request on this
        /// instance, including the Content-Type of GET and DownloadFile requests; only UploadFiles
        /// sets its own multipart type.
        /// </summary>
        private string ContentType;
        /// <summary>
        /// Set by WebExceptionProc to the status code of an HTTP error response.
        /// </summary>
        private int mHttpStatus = 200;
        /// <summary>
        /// Becomes KeepAlive on POST, PUT, DELETE and GET requests.
        /// </summary>
        private bool mGOKeep = true;

        public void SetContentType(string contentType)
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException when a key is already present, so a second
        /// command call on the same instance throws here, before any worker starts; resending goes
        /// through ReExcuteCommandNewData.
        /// </summary>
        protected void PostCommand(string url, string data)
        {
            mParamMap.Add(F_URL, url);
            mParamMap.Add(F_DATA, data);
            initCommand(CMD_POST, false);
        }

        protected void DeleteCommand(string url, string data)
        {
            mParamMap.Add(F_URL, url);
            mParamMap.Add(F_DATA, data);
            initCommand(CMD_DELETE, false);
        }

        protected void GetCommand(string url, string data)
        {
            mParamMap.Add(F_URL, url);
            mParamMap.Add(F_DATA, data);
            initCommand(CMD_GET, false);
        }

        /// <summary>
        /// Progress reporting is enabled on the worker, so the Start, Doing and Finish reports that
        /// UploadFiles sends reach CommandStatus.
        /// </summary>
        protected void UploadFilesCommand(string url, List<UploadFile> files, NameValueCollection values)
        {
            mParamMap.Add(F_URL, url);
            mParamMap.Add(F_UPLOAD_FILES, files);
            mParamMap.Add(F_NAMEVALUE_COLLECTION, values);
            initCommand(CMD_UPLOADFILE, true);
             
        }

        /// <summary>
        /// data decides the verb later: empty means GET, and anything else is sent as a POST body
        /// (see DownloadFile).
        /// </summary>
        protected void DownloadFileCommand(string url, string data, string downloadFilPath)
        {
            mParamMap.Add(F_URL, url);
            mParamMap.Add(F_DATA, data);
            mParamMap.Add(F_DOWONLOADFILEPATH, downloadFilPath);
            initCommand(CMD_DOWNLOADFILE, true);
        }

         protected void PutCommand(string url, string data)
        {
            mParamMap.Add(F_URL, url);
            mParamMap.Add(F_DATA, data);
            initCommand(CMD_PUT, true);
        }
        /// <summary>
        /// Remove comes first because Add throws on an existing key. Only F_DATA changes and the
        /// existing worker is rerun, so the URL and command code of the previous call are reused;
        /// RunWorkerAsync throws InvalidOperationException while that worker is still busy.
        /// </summary>
        protected void ReExcuteCommandNewData(string data)
        {
            mParamMap.Remove(F_DATA);
            mParamMap.Add(F_DATA, data);
            ReCommand();
        }

        /// <summary>
        /// Runs on the worker thread via WorkerBase.run. A null F_URL or F_DATA entry makes
        /// ToString throw NullReferenceException before any request, which WorkerBase reports as
        /// ERR_C_SYSTEM; an unknown code does nothing and leaves mResultObject as it was.
        /// </summary>
        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            switch (mCommand)
            {
                case CMD_POST:
                    {
                        PostMethod(mParamMap[F_URL].ToString(), mParamMap[F_DATA].ToString());
                        break;
                    }
                case CMD_UPLOADFILE:
                    {
                        // The as-casts yield null for a missing or mistyped entry; UploadFiles
                        // accepts null values but not null files.
                        UploadFiles(mParamMap[F_URL].ToString(), mParamMap[F_UPLOAD_FILES] as List<UploadFile>, mParamMap[F_NAMEVALUE_COLLECTION] as NameValueCollection); 
                        break;
                    }
                case CMD_DOWNLOADFILE:
                    {
                        DownloadFile(mParamMap[F_URL].ToString(), mParamMap[F_DATA].ToString(), mParamMap[F_DOWONLOADFILEPATH].ToString());
                        break;
                    }
                case CMD_GET:
                    {
                        GetMethod(mParamMap[F_URL].ToString(), mParamMap[F_DATA].ToString());
                        break;
                    }
                case CMD_DELETE:
                    {
                        DeleteMethod(mParamMap[F_URL].ToString(), mParamMap[F_DATA].ToString());
                        break;
                    }
                case CMD_PUT:
                    {
                        PutMethod(mParamMap[F_URL].ToString(), mParamMap[F_DATA].ToString());
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// The body is the UTF-8 encoding of data, and ContentLength is set from that byte count,
        /// not the character count: "é" is one character but two bytes.
        /// </summary>
        private void PostMethod(string url, string data)
        {
            try
            {
                Encoding enc = Encoding.UTF8;
                byte[] postData = enc.GetBytes(data);
                // Only WebException is caught below; a malformed url makes Create throw
                // UriFormatException, which reaches WorkerBase as ERR_C_SYSTEM.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Headers.Add("GO-Agent", "GO-PC");
                webRequest.UserAgent = "GO-PC/" + ControlUtil.GetAppVersionString();
                webRequest.Method = "POST";
                webRequest.KeepAlive = mGOKeep;
                
                if (ContentType == null)
                    webRequest.ContentType = CONTENTTYPE_JSON;
                else
                    webRequest.ContentType = ContentType;

                webRequest.Accept = CONTENTTYPE_JSON;
                webRequest.ContentLength = postData.Length;
                // The shared container sends cookies stored by earlier requests and records the
                // Set-Cookie headers of this response, which keeps a server session across
                // instances.
                webRequest.CookieContainer = ApplicationCommonData.data.CookieContainer;

                Stream postStrm = webRequest.GetRequestStream();
                postStrm.Write(postData, 0, postData.Length);
                postStrm.Close();

                // GetResponse throws WebException for error statuses as well as network failures,
                // so those go to WebExceptionProc instead of the SetResult below.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                webResponse.Cookies = webRequest.CookieContainer.GetCookies(webRequest.RequestUri);
                // The response stream is passed on unread and is not closed here; the receiver of
                // CommandComplete reads it.
                SetResult(GOExCode.SUCCESS, "", webResponse.GetResponseStream());
            }
            catch (WebException ex)
            {
                WebExceptionProc(ex,url,"PostMethod");
            }
        }

        /// <summary>
        /// Same request sequence as PostMethod, with the verb PUT.
        /// </summary>
        private void PutMethod(string url, string data)
        {
            try
            {
                Encoding enc = Encoding.UTF8;
                byte[] postData = enc.GetBytes(data);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);  
                webRequest.Method = "PUT";
                webRequest.KeepAlive = mGOKeep;
                if (ContentType == null)
                    webRequest.ContentType = CONTENTTYPE_JSON;
                else
                    webRequest.ContentType = ContentType;
                 
                webRequest.Accept = CONTENTTYPE_JSON;
                webRequest.ContentLength = postData.Length;
                webRequest.UserAgent = "GO-PC/" + ControlUtil.GetAppVersionString();
                webRequest.Headers.Add("GO-Agent", "GO-PC");
                webRequest.CookieContainer = ApplicationCommonData.data.CookieContainer;
              
                Stream postStrm = webRequest.GetRequestStream();
                postStrm.Write(postData, 0, postData.Length);
                postStrm.Close();

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                webResponse.Cookies = webRequest.CookieContainer.GetCookies(webRequest.RequestUri);
                SetResult(GOExCode.SUCCESS, String.Empty, webResponse.GetResponseStream());
            }
            catch (WebException ex)
            {
                WebExceptionProc(ex, url,"PutMethod");
                
            }
        }

        /// <summary>
        /// Same sequence as PostMethod with the verb DELETE, so data is sent as a request body.
        /// </summary>
        private void DeleteMethod(string url, string data)
        {
            try
            {
                Encoding enc = Encoding.UTF8;
                byte[] postData = enc.GetBytes(data);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "DELETE";
                webRequest.KeepAlive = mGOKeep;
                if (ContentType == null)
                    webRequest.ContentType = CONTENTTYPE_JSON;
                else
                    webRequest.ContentType = ContentType;

                webRequest.Accept = CONTENTTYPE_JSON;
                webRequest.ContentLength = postData.Length;
                webRequest.UserAgent = "GO-PC/" + ControlUtil.GetAppVersionString();
                webRequest.Headers.Add("GO-Agent", "GO-PC");
                webRequest.CookieContainer = ApplicationCommonData.data.CookieContainer;

                Stream postStrm = webRequest.GetRequestStream();
                postStrm.Write(postData, 0, postData.Length);
                postStrm.Close();

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                webResponse.Cookies = webRequest.CookieContainer.GetCookies(webRequest.RequestUri);
                SetResult(GOExCode.SUCCESS, String.Empty, webResponse.GetResponseStream());
            }
            catch (WebException ex)
            {
                WebExceptionProc(ex, url, "DeleteMethod");

            }
        }

        private void GetMethod(string url, string data)
        {
            try
            {
                // data is appended as a query string without encoding. A url ending in "/list"
                // with data "page=2" gets "?page=2" added; one that already contains "?" gets
                // "&page=2". Null or empty data leaves the url unchanged.
                if (data != null && !data.Equals(""))
                {
                    url = url + (url.Contains("?") ? "&" : "?") + data;
                }

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
             
                webRequest.Method = "GET";   
                webRequest.KeepAlive = mGOKeep;
                if (ContentType == null)
                    webRequest.ContentType = CONTENTTYPE_JSON;
                else
                    webRequest.ContentType = ContentType;

                webRequest.UserAgent = "GO-PC/" + ControlUtil.GetAppVersionString();
                webRequest.Headers.Add("GO-Agent", "GO-PC");

                webRequest.Accept = CONTENTTYPE_JSON;
                webRequest.CookieContainer = ApplicationCommonData.data.CookieContainer;

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();

                // Unlike POST, PUT and DELETE, the response's Cookies property is not filled in
                // here, though the shared container still records the cookies.
                SetResult(GOExCode.SUCCESS, String.Empty, webResponse.GetResponseStream());
            }
            catch (WebException ex)
            {
                WebExceptionProc(ex, url, "GetMethod");

            }
        }
         
        /// <summary>
        /// Builds a multipart/form-data body by hand: one part per entry of values, then one part
        /// per file with its bytes streamed in UPLOAD_PACKET_SIZE chunks, then the closing
        /// delimiter. The response is read only after all of that is written.
        /// </summary>
        private void UploadFiles(string url, List<UploadFile> files, NameValueCollection values)
        {   
            // Turns on the percentage throttle in WorkerBase.ReportStatus; the flag stays set on
            // this instance for later commands too.
            mReportStatusUse = true;
            try
            {
                HttpWebRequest webReqUploadFile = (HttpWebRequest)WebRequest.Create(url);
                webReqUploadFile.Method = "POST";
                // The boundary is a run of dashes followed by the current tick count in hex, which
                // makes it unlikely to occur inside the file bytes.
                string formDataBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
                webReqUploadFile.ContentType = "multipart/form-data; boundary=" + formDataBoundary;

                webReqUploadFile.Accept = CONTENTTYPE_JSON;
                webReqUploadFile.UserAgent = "GO-PC/" + ControlUtil.GetAppVersionString();
                webReqUploadFile.Headers.Add("GO-Agent", "GO-PC");
                

                webReqUploadFile.CookieContainer = ApplicationCommonData.data.CookieContainer;

                // Delimiter lines are "--" plus the boundary declared in the header; the closing
                // delimiter adds another "--" at the end.
                formDataBoundary = "--" + formDataBoundary;
                using (Stream reqStream = webReqUploadFile.GetRequestStream())
                {

                    byte[] formitembytes;
                    if (values != null)
                    {
                        foreach (string key in values.Keys)
                        {
                            // Each field part is a delimiter, a Content-Disposition line with the
                            // key, a blank line, the UTF-8 value and a line break, with
                            // Environment.NewLine supplying the breaks.
                            formitembytes = Encoding.ASCII.GetBytes(formDataBoundary + Environment.NewLine);
                            reqStream.Write(formitembytes, 0, formitembytes.Length);
                            formitembytes = Encoding.ASCII.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", key, Environment.NewLine));
                            reqStream.Write(formitembytes, 0, formitembytes.Length);
                            formitembytes = Encoding.UTF8.GetBytes(values[key] + Environment.NewLine);
                            reqStream.Write(formitembytes, 0, formitembytes.Length);
                        }
                    }
                     
                    // A null files list throws NullReferenceException, which is not a WebException
                    // and so reaches WorkerBase as ERR_C_SYSTEM.
                    foreach (UploadFile info in files)
                    {
                        DownUploadStatusInfo statusInfo = new DownUploadStatusInfo();
                        formitembytes = Encoding.ASCII.GetBytes(formDataBoundary + Environment.NewLine);
                        reqStream.Write(formitembytes, 0, formitembytes.Length);

                        // info.Filename is the local path opened below; the header's filename is
                        // the result of StringUtil.getFileNameExtractFromPath on it, and info.Name
                        // is the form field.
                        formitembytes = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", info.Name, StringUtil.getFileNameExtractFromPath(info.Filename), Environment.NewLine));
                        reqStream.Write(formitembytes, 0, formitembytes.Length);

                        formitembytes = Encoding.ASCII.GetBytes(String.Format("Content-Type: {0}{1}{1}", info.ContentType, Environment.NewLine));
                        reqStream.Write(formitembytes, 0, formitembytes.Length);

                        // FileShare.ReadWrite lets the file be read while another program holds it
                        // open for writing.
                        using (var fileStream = new FileStream(info.Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            statusInfo.status = DownUploadStatus.Start;
                            statusInfo.totalSize = (int)fileStream.Length;
                            statusInfo.currentSize = 0;
                            ReportStatus(0, statusInfo);
                        
                            const int bufferLength = UPLOAD_PACKET_SIZE;
                            byte[] buffer = new byte[bufferLength];
                            // currentSize already includes a chunk when it is reported, just
                            // before that chunk is written. A 25000-byte file reads 10240, 10240
                            // and 4520 bytes and reports 10240, 20480 and 25000; the read of 0
                            // then ends the loop and Finish is sent.
                            int bytesRead = fileStream.Read(buffer, 0, UPLOAD_PACKET_SIZE);
                        
                            statusInfo.status = DownUploadStatus.Doing;   
                            statusInfo.currentSize += bytesRead;
                            while (bytesRead > 0)
                            {
                                ReportStatus(0, statusInfo);
                                reqStream.Write(buffer, 0, bytesRead);
                                bytesRead = fileStream.Read(buffer, 0, bufferLength);
                                statusInfo.currentSize +=  bytesRead;
                            }
                            statusInfo.status = DownUploadStatus.Finish;
                            ReportStatus(0, statusInfo);
                        
                            // The line break ends the file part, so the next delimiter starts on
                            // its own line.
                            formitembytes = Encoding.ASCII.GetBytes(Environment.NewLine);
                            reqStream.Write(formitembytes, 0, formitembytes.Length);
                        }
                    }
                     
                    byte[] endBoundaryBytes = Encoding.ASCII.GetBytes(formDataBoundary + "--");
                    reqStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                }

                {
                    // The response is requested only after the using block has closed the request
                    // stream, which completes the body.
                    WebResponse rsp = webReqUploadFile.GetResponse();
                    SetResult(GOExCode.SUCCESS, String.Empty, rsp.GetResponseStream());
                }
            }
            catch (WebException ex)
            {
                WebExceptionProc(ex, url, "UploadFiles");

            }
        }

        /// <summary>
        /// Sends the request, then branches on the response Content-Type. A binary application type
        /// is streamed into downloadFilPath with progress and cancellation checks; anything else is
        /// buffered and returned as ERR_C_DOWNLOAD_FAIL. The finally block closes the response and
        /// both streams on every path.
        /// </summary>
        private void DownloadFile(string url, string data, string downloadFilPath)
        {
            int readBytes = 0;
            Stream dlStream = null;
            Stream fileStream = null;
            WebResponse webResponse = null;
            Encoding enc = Encoding.UTF8;
            // Empty data gives zero bytes, which selects GET and skips writing a body below.
            byte[] postData = enc.GetBytes(data);        

            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // a GET cannot carry a body: data goes as a POST body
                webRequest.Method = postData.Length > 0 ? "POST" : "GET";
                if (ContentType == null)
                    webRequest.ContentType = CONTENTTYPE_JSON;
                else
                    webRequest.ContentType = ContentType;
                
                webRequest.Accept = "application/octet-stream";
                webRequest.UserAgent = "GO-PC/" + ControlUtil.GetAppVersionString();
                webRequest.Headers.Add("GO-Agent", "GO-PC");

                webRequest.ProtocolVersion = HttpVersion.Version10;
                webRequest.CookieContainer = ApplicationCommonData.data.CookieContainer;
                webRequest.ContentLength = postData.Length;

                 
                if (postData.Length > 0)
                {
                    using (Stream stream = webRequest.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                        stream.Flush();
                    }
                }
   
                webResponse = webRequest.GetResponse();

                // "application/pdf" or "application/octet-stream" counts as a file.
                // "application/json; charset=utf-8", "text/html" or "text/plain" do not, and their
                // body goes to the else branch.
                if (webResponse.ContentType.Contains("application/") && !webResponse.ContentType.Contains("application/json"))
                {
                    dlStream = webResponse.GetResponseStream();
                    fileStream = File.Create(downloadFilPath);
                    // Reads 1 KB per step. mReportStatusUse is set only by UploadFiles, so on an
                    // instance that has not uploaded, ReportStatus forwards every chunk
                    // unthrottled.
                    byte[] downBuffer = new byte[1024];
                    int currentdataSize;
                    DownUploadStatusInfo statusInfo = new DownUploadStatusInfo();
                    statusInfo.status = DownUploadStatus.Start;
                    // ContentLength is -1 when the server sends no length; with the throttle on,
                    // the percentage then comes out negative and no Doing report passes.
                    statusInfo.totalSize = (int)webResponse.ContentLength;
                    ReportStatus(0, statusInfo);
                    statusInfo.status = DownUploadStatus.Doing;
                    // isWorkerCancel is tested before each read, so CancelWorker stops the copy
                    // within one chunk.
                    while (!isWorkerCancel && (currentdataSize = dlStream.Read(downBuffer, 0, downBuffer.Length)) > 0)
                    {
                        fileStream.Write(downBuffer, 0, currentdataSize);
                        readBytes += currentdataSize;
                        statusInfo.currentSize = readBytes;
                        ReportStatus(0, statusInfo);
                    }
                    if (isWorkerCancel)
                    {
                        // cancelled: the partial file is not kept
                        fileStream.Close();
                        File.Delete(downloadFilPath);
                        SetResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, null);
                        return;
                    }
                    statusInfo.status = DownUploadStatus.Finish;
                    ReportStatus(0, statusInfo);

                    SetResult(GOExCode.SUCCESS, String.Empty, null);
                }
                else
                {
                    // The reply body, such as a JSON error, is copied into memory because the
                    // finally block closes the response before the caller could read it. Position
                    // is reset so reading starts at the first byte.
                    MemoryStream body = new MemoryStream();
                    webResponse.GetResponseStream().CopyTo(body);
                    body.Position = 0;
                    SetResult(GOExCode.ERR_C_DOWNLOAD_FAIL, String.Empty, body);
                }
            }
            catch (WebException ex)
            {
                WebExceptionProc(ex, url, "DownloadFile");
            }
            finally
            {
                
                if (webResponse != null)
                    webResponse.Close();
                if (dlStream != null)
                    dlStream.Close();

                if (fileStream != null)
                    fileStream.Close();
            }
        }

        // the message from the application's resources; none where WPF is absent (no Application, or no WPF assembly)
        private static string FindResourceString(string key)
        {
            try
            {
                return ApplicationResourceString(key);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// NoInlining keeps the reference to WPF's Application in its own method. If the WPF
        /// assembly cannot be loaded, the FileNotFoundException is raised when this method is
        /// compiled and lands in FindResourceString's catch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ApplicationResourceString(string key)
        {
            // Application.Current is null outside a WPF application, and TryFindResource returns
            // null for a missing key, so both cases give a null message.
            return (string)Application.Current?.TryFindResource(key);
        }

        /// <summary>
        /// Maps a WebException to a result. A 405 gives ERR_C_SERVER_NOTALLOWMETHOD, and a failure
        /// with no response at all, such as a refused connection or a timeout, gives
        /// ERR_C_HTTPWEBREQUEST. Any other HTTP error status is returned as SUCCESS with the
        /// server's error body, and its status is kept in mHttpStatus.
        /// </summary>
        private void WebExceptionProc(WebException ex, string url, string methodName)
        {
            Logger.writeError("WebExceptionProc Exception-" + ex.Message + ",url="+url+", Stream="+ex.Response);
            // 405 is recognised from the message text rather than the status code, and it is
            // tested first so the ex.Response branch never treats it as an ordinary error status.
            if (ex.Message.Contains("(405) Method Not Allowed"))
            {
                Logger.writeError(methodName + " Exception-" + ex.Message + ",url=" + url);
                SetResult(GOExCode.ERR_C_SERVER_NOTALLOWMETHOD, FindResourceString("MSG_ERR_SERVER_NOTALLOWMETHOD"), null);
            }
            else if (ex.Response == null)
            {
                SetResult(GOExCode.ERR_C_HTTPWEBREQUEST, FindResourceString("MSG_ERR_HTTP"), null);
                Logger.writeError(methodName + " Exception-" + ex.Message+",url="+url);
            }
            else
            { 
                // A 404 or a 500, for example, stores that number and hands the error body to the
                // caller under SUCCESS, leaving the caller to read the server's reply.
                mHttpStatus = (int)((HttpWebResponse)ex.Response).StatusCode;
                SetResult(GOExCode.SUCCESS, String.Empty, ex.Response.GetResponseStream());
            }
        }
    }

    /// <summary>
    /// Describes one file part for UploadFiles: Name is the form field, Filename the local path to
    /// read, and ContentType the part's type.
    /// </summary>
    public class UploadFile
    {
        public UploadFile()
        {
            // Default part type when the caller sets none.
            ContentType = "application/octet-stream";
        }

        public string Name
        {
            get;
            set;
        }
        public string Filename
        {
            get;
            set;
        }
        public string ContentType
        {
            get;
            set;
        }
    }
}
