/*
 * Opens note mail windows by URL for listing, previewing, reading and writing. The write overloads
 * can prefill one address and name or a list of recipients, and one call closes every note mail
 * window.
 */
using GroupOffice.NoteMail.TransObject;
using System.Collections.Generic;

namespace GroupOffice.NoteMail
{
    interface INoteMailCaller
    {
        void ShowNoteList(string url);

        void ShowNotePreview(string url);

        void ShowNoteWrite(string url);

        void ShowNoteWrite(string url, string email, string name);

        void ShowNoteWrite(string url, List<ToMailUser> users);

        void ShowNoteRead(string url);

        void AllCloseNoteMailWindow();
    }
}
