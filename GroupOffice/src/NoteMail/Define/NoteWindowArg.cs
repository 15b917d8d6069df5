/*
 * Holds what a NoteMailWindow is opened with: the full url, the window type, and a recipient list
 * that stays null unless it is assigned after construction.
 */
using System.Collections.Generic;

namespace GroupOffice.NoteMail.Define
{
    class NoteWindowArg
    {
        public string url { get; set; }
        public NoteWindowType winType { get; set; }
        public List<ToMailUser> toMailUsers { get; set; }

        public NoteWindowArg(string url, NoteWindowType winType)
        {
            this.url = url;
            this.winType = winType;
        }
    }
}
