/*
 * Runs one file download through the inherited server command and turns its completion into a
 * single delegateUpdate event. DownloadFile subscribes a handler to CommandComplete before it
 * starts DownloadFileCommand, so the handler is in place when the result arrives. The handler
 * sorts each result into one of three outcomes. A success gives a DownloadFileTO. A
 * download-failure code gives a DownloadFileTO read from the response. A null result or any other
 * code gives a GOException.
 */
using System;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Util;
using GOUpdate.TransObject;
using System.IO;
using System.Windows.Controls;


namespace GOUpdate.Data
{
    class UpdateServerData : ServerData
    {
        public void DownloadFile(string downloadUrl, string downloadPath)
        {
            // The handler runs when the command completes and ends by raising delegateUpdate with
            // either a transfer object or an exception.
            CommandComplete += new DelegateCommandComplete(delegate(CommandResultTO commandResult)
                {
                    try
                    {
                        if (commandResult == null)
                        {
                            throw new GOException(GOExCode.ERR_C_DOWNLOAD_FAIL, "UpdateServerData/DownloadFile download failed");
                        }
                        else
                        {
                            Logger.writeInfo("UpdateServerData/DownloadFile commandResult=" + commandResult.code);
                            DownloadFileTO transObj;
                            if (commandResult.code.Equals(GOExCode.SUCCESS))
                            {
                                if (commandResult.obj != null)
                                {
                                    transObj = BaseTransObject.DeserializeJson<DownloadFileTO>(commandResult.obj as Stream);
                                }
                                else
                                {
                                    // A success with no response body still produces a
                                    // DownloadFileTO with code SUCCESS, so listeners get the same
                                    // type as a success with a body.
                                    transObj = new DownloadFileTO();
                                    transObj.code = GOExCode.SUCCESS;
                                }
                            }
                            else if (commandResult.code.Equals(GOExCode.ERR_C_DOWNLOAD_FAIL))
                            {
                                transObj = BaseTransObject.DeserializeJson<DownloadFileTO>(commandResult.obj as Stream);
                                Logger.writeInfo("UpdateServerData/DownloadFile DownloadFileTO[" + transObj + "]");
                            }
                            else
                            {
                                // Any code other than SUCCESS or ERR_C_DOWNLOAD_FAIL becomes a
                                // GOException, and the catch below forwards it in place of a
                                // transfer object.
                                throw new GOException(commandResult.code, commandResult.message);
                            }

                            delegateUpdate(transObj);
                        }
                    }
                    catch (GOException e)
                    {
                        if(e.InnerException != null)
                        {
                            Logger.writeError("UpdateServerData/DownloadFile InnerExceptionException " + e.InnerException.Message);
                        }

                        // Errors are passed through the same event instead of being rethrown, so a
                        // listener must check whether it received a GOException.
                        delegateUpdate(e);
                    }
                }
            );
            DownloadFileCommand(downloadUrl, string.Empty, downloadPath);
        }
        public delegate void DelegateUpdateServer(Object result);
        /// <summary>
        /// Raised with a DownloadFileTO or a GOException as its argument.
        /// </summary>
        public event DelegateUpdateServer delegateUpdate;
    }
}
