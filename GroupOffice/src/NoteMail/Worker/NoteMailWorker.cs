/*
 * Fetches the new note-mail count from the server on a background worker. GetNoteMailCountCommand
 * starts command 1 through the base class, and excuteCommand routes it to GetNoteMailCount. That
 * method makes a synchronous server call, turns any exception into the result object, and lets
 * SuccessCheckProcWithAuth decide whether to publish the result or to try again.
 */
using System;
using System.ComponentModel;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Util;

namespace GroupOffice.NoteMail.Worker
{
    class NoteMailWorker : ServerWorkerBase
    {
        private const int CMD_GET_NOTEMAIL_COUNT = 1;
        public void GetNoteMailCountCommand()
        {
            initCommand(CMD_GET_NOTEMAIL_COUNT, false);
        }

        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            switch (mCommand)
            {
                case CMD_GET_NOTEMAIL_COUNT:
                    GetNoteMailCount();
                    break;
            }
        }

        private void GetNoteMailCount()
        {
            if (isWorkerCancel)
            {
                return;
            }

            object obj;

            try
            {
                ServerData serverData = new ServerData();
                obj = serverData.GetSyncCommand<NoteMailCountTO>(UrlManager.GetServerContext() + UrlManager.URL_NOTEMAIL_NEWCOUNT, null);
            }
            catch (Exception ex)
            {
                obj = ex;
                Logger.writeError("SessionSwitchWorker/GetNoteMailCount Exception " + ex.Message);
            }

            // Only STAY publishes a result, built from the response's code and message; any
            // outcome other than STAY or RETRY sets nothing here.
            SuccessCheckType ret = SuccessCheckProcWithAuth(obj);
            if (ret == SuccessCheckType.STAY)
            {
                SetResult(MakeResult(((BaseTransObject)obj).code, ((BaseTransObject)obj).message, obj));
            }
            else if (ret == SuccessCheckType.RETRY)
            {
                // Each RETRY calls again recursively; the cancel check at the top ends the chain
                // once the worker has been cancelled.
                GetNoteMailCount();
            }
        }
    }
}
