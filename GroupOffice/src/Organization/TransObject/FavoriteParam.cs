/*
 * Request and response shapes for the favorite-user calls: the add and delete requests carry
 * target user ids, GetFavoriteReqTO carries page, offset and sort strings, and the responses
 * return FavoriteUserData lists or, for ApnsUsersTO, plain strings. FavoriteWorker sends the add
 * and delete requests to the same favorite URL, one as a post and one as a delete.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    class AddFavoriteReqTO : BaseReqTransObject
    {
        /// <summary>
        /// ids is created empty so a caller can add to it right after construction, as
        /// FavoriteWorker does with a single user id.
        /// </summary>
        public AddFavoriteReqTO()
        {
            this.ids = new List<string>();
        }
        public List<string> ids { get; set; }
    }

    [DataContract]
    [Serializable]
    class AddFavoriteUserTO : BaseTransObject
    {
        /// <summary>
        /// After a successful add, FavoriteWorker overwrites data[0].id with the requested user id,
        /// so this list needs at least one entry in that case.
        /// </summary>
        [DataMember]
        public List<FavoriteUserData> data { get; set; }
    }


    // 즐겨찾기 조회
    [DataContract]
    [Serializable]
    class FavoriteUserData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string position { get; set; }
        [DataMember]
        public string thumbnail { get; set; }
        [DataMember]
        public string companyId { get; set; }
    }

    class GetFavoriteReqTO : BaseReqTransObject
    {
        public string page { get; set; }
        public string offset { get; set; }
        public string sort { get; set; }
    }

    [DataContract]
    [Serializable]
    class GetFavoriteUserTO : BaseTransObject
    {
        [DataMember]
        public List<FavoriteUserData> data { get; set; }
        [DataMember]
        public PageData page { get; set; }
    }

    [DataContract]
    [Serializable]
    class ApnsUsersTO : BaseTransObject
    {
        /// <summary>
        /// A bare list of strings, unlike the other favorite responses, which carry
        /// FavoriteUserData.
        /// </summary>
        [DataMember]
        public List<string> data { get; set; }
    }

    class DeleteFavoriteReqTO : BaseReqTransObject
    {
        /// <summary>
        /// Created empty for the same reason as in AddFavoriteReqTO: FavoriteWorker appends the one
        /// id to delete straight after construction.
        /// </summary>
        public DeleteFavoriteReqTO()
        {
            this.ids = new List<string>();
        }
        public List<string> ids { get; set; }
    }
}
