using System.Collections.Generic;
using GroupOffice.Common;
using GroupOffice.NoteMail.TransObject;

namespace GroupOffice.NoteMail.Define
{
    public enum NoteWindowType
    {
        LIST,
        READ,
        WRITE,
        WRITE_DIRECT,
        PREVIEW
    }

    public class NoteWindowArg
    {
        public NoteWindowType winType;
        public string url;
        public List<ToMailUser> toMailUsers;
    }
}
