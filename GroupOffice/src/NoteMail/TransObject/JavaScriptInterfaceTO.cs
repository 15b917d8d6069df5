/*
 * JSON command sent from the note-mail page: function names the action and param1 to param3 carry
 * its string arguments.
 */
using GroupOffice.Common;
using System;
using System.Runtime.Serialization;

namespace GroupOffice.NoteMail.TransObject
{
    [Serializable]
    [DataContract]
    public class JavaScriptInterfaceTO : BaseTransObject
    {
        [DataMember]
        public string function { get; set; }

        [DataMember]
        public string param1 { get; set; }

        [DataMember]
        public string param2 { get; set; }

        [DataMember]
        public string param3 { get; set; }
    }
}
