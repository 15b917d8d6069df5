/*
 * Result of a favorite-user delete call, whose ids list is created empty in the constructor so a
 * removed id can be appended to it.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    [DataContract]
    [Serializable]
    class DeleteFavoriteUserTO : BaseTransObject
    {
        public DeleteFavoriteUserTO()
        {
            this.ids = new List<string>();
        }
        public List<string> ids { get; set; }
    }
}
