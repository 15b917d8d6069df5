/*
 * Server response carrying the new note-mail count as a string in data.
 */
using GroupOffice.Common;
using System;
using System.Runtime.Serialization;

namespace GroupOffice.NoteMail.TransObject
{
    [Serializable]
    [DataContract]
    public class NoteMailCountTO : BaseTransObject
    {
        [DataMember]
        public string data { get; set; }
    }
}
