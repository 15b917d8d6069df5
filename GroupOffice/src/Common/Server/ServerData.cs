using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace GroupOffice.Common.Server
{
    /// <summary>
    /// GroupOffice's API on ServerData (GOCommonLibrary): synchronous requests for the workers' own threads (a reply is read into T,
    /// a failure throws GOException), and asynchronous ones that report through delegateServerData (T or GOException)
    /// and delegateServerDataStatus (DownUploadStatusInfo).
    /// </summary>
    public partial class ServerData
    {
        public delegate void DelegateServer(object obj);

        public event DelegateServer delegateServerData = delegate (object obj) { };
        public event DelegateServer delegateServerDataStatus = delegate (object obj) { };

        private bool mUseSSL;

        public void SetUseSSL(bool useSSL)
        {
            mUseSSL = useSSL;
        }

        public void SetGOKeep(bool goKeep)
        {
            mGOKeep = goKeep;
        }

        public void SetIgnoreSSL(bool ignoreSSL)
        {
            if (ignoreSSL)
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            else
                ServicePointManager.ServerCertificateValidationCallback = null;
        }

        public T GetSyncCommand<T>(string url)
        {
            return GetSyncCommand<T>(url, null);
        }

        public T GetSyncCommand<T>(string url, object param)
        {
            return SyncCommand<T>(CMD_GET, url, param);
        }

        public T PostSyncCommand<T>(string url, object param)
        {
            return SyncCommand<T>(CMD_POST, url, param);
        }

        public T PutSyncCommand<T>(string url, object param)
        {
            return SyncCommand<T>(CMD_PUT, url, param);
        }

        public T DeleteSyncCommand<T>(string url)
        {
            return DeleteSyncCommand<T>(url, null);
        }

        public T DeleteSyncCommand<T>(string url, object param)
        {
            return SyncCommand<T>(CMD_DELETE, url, param);
        }

        public void PostAsyncCommand<T>(string url, object param)
        {
            CommandComplete += (crto) => delegateServerData(ToResult<T>(crto, default(T)));
            PostCommand(RequestUrl(url), RequestData(param));
        }

        public void DownloadFile<T>(string url, string downloadPath, T resultTO) where T : BaseTransObject
        {
            CommandComplete += (crto) => delegateServerData(ToResult<T>(crto, resultTO));
            CommandStatus += (status) => delegateServerDataStatus(status);
            DownloadFileCommand(RequestUrl(url), String.Empty, downloadPath);
        }

        public void UploadFile<T>(string url, string filePath, T resultTO) where T : BaseTransObject
        {
            UploadFile<T>(url, filePath, null, resultTO);
        }

        public void UploadFile<T>(string url, string filePath, NameValueCollection param, T resultTO) where T : BaseTransObject
        {
            CommandComplete += (crto) => delegateServerData(ToResult<T>(crto, resultTO));
            CommandStatus += (status) => delegateServerDataStatus(status);
            UploadFile file = new UploadFile();
            file.Name = "file";
            file.Filename = filePath;
            UploadFilesCommand(RequestUrl(url), new List<UploadFile> { file }, param);
        }

        private T SyncCommand<T>(int command, string url, object param)
        {
            mResultObject = null;
            mHttpStatus = 200;
            url = RequestUrl(url);
            string data = RequestData(param);
            Logger.writeDebug("ServerData/SyncCommand command=", command.ToString(), ", url=", url);

            switch (command)
            {
                case CMD_GET: GetMethod(url, data); break;
                case CMD_POST: PostMethod(url, data); break;
                case CMD_PUT: PutMethod(url, data); break;
                case CMD_DELETE: DeleteMethod(url, data); break;
            }

            object result = ToResult<T>(mResultObject, default(T));
            if (result is GOException)
                throw (GOException)result;
            return (T)result;
        }

        // a reply stream is read into T (its code is the HTTP status when the body has none); a failure gives GOException
        private object ToResult<T>(CommandResultTO crto, T resultTO)
        {
            try
            {
                if (crto == null)
                    return new GOException(isWorkerCancel ? GOExCode.ERR_C_WORK_CANCEL : GOExCode.ERR_C_HTTPWEBREQUEST, String.Empty);

                Stream stream = crto.obj as Stream;
                if (stream != null)
                {
                    T result;
                    using (stream)
                        result = BaseTransObject.DeserializeJson<T>(stream);
                    BaseTransObject bto = result as BaseTransObject;
                    if (bto != null && bto.code == null)
                        bto.code = mHttpStatus.ToString();
                    return result;
                }

                if (!GOExCode.SUCCESS.Equals(crto.code))
                    return new GOException(crto.code, crto.message);

                if (resultTO is BaseTransObject)
                    (resultTO as BaseTransObject).code = GOExCode.SUCCESS;
                return resultTO;
            }
            catch (GOException ge)
            {
                return ge;
            }
        }

        private string RequestUrl(string url)
        {
            if (mUseSSL && url.StartsWith("http://"))
                return "https://" + url.Substring("http://".Length);
            return url;
        }

        private string RequestData(object param)
        {
            if (param == null)
                return String.Empty;
            if (param is string)
                return (string)param;
            if (param is BaseReqTransObject)
                return ((BaseReqTransObject)param).ToRequestData();
            return new JavaScriptSerializer().Serialize(param);
        }
    }
}
