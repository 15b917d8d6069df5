/*
 * Builds the request for sending a message and converts recipient selections between UI view
 * models and wire nodes. convertCircleViewModelToCircleData turns a CompositeCollection of
 * department, person and domain-code view models into CircleNodeData entries for accessTarget or
 * exceptionTarget. convertCircleTOToCircleViewModel rebuilds view models from the NodeData list of
 * a detail response. Node types travel as NodeType member names, so both directions must use the
 * same strings for a round trip to keep its meaning.
 */
using GroupOffice.Common;
using GroupOffice.Organization.Model;
using System.Collections.Generic;
using System.Windows.Data;

namespace GroupOffice.AlimTalk.TransObject
{
    class SendPubsubReqTO : BaseReqTransObject
    {   
        public string userSeq { get; set; }
        public string message { get; set; }
        public string resource { get; set; }
        public string attId { get; set; }
        public CircleData accessTarget { get; set; }
        public CircleData exceptionTarget { get; set; }

    }

    class CircleData
    {

        public CircleData()
        {
            // Starting with an empty list lets the converter call nodes.Add without a null check.
            nodes = new List<CircleNodeData>();
        }

        public List<CircleNodeData> nodes { get; set; }

        public static CircleData convertCircleViewModelToCircleData(CompositeCollection viewModels)
        {
            CircleData newCd = new CircleData();
            for (int i = 0; i < viewModels.Count; i++)
            {
                CircleNodeData cnd;
                // Matching uses exact GetType, so a subclass of any of the three view models falls
                // to the else branch and is skipped.
                if (viewModels[i].GetType() == typeof(CircleDepartmentViewModel))
                {
                    cnd = new CircleNodeData();
                    cnd.nodeId = ((CircleDepartmentViewModel)viewModels[i]).DeptId;
                    cnd.nodeValue = ((CircleDepartmentViewModel)viewModels[i]).DepartmentName;
                    // true sends subdepartment and false sends department; the reverse method maps
                    // these two strings back to the same flag.
                    if (((CircleDepartmentViewModel)viewModels[i]).IsSubInclude) {
                        cnd.nodeType = NodeType.subdepartment.ToString();
                    } else {
                        cnd.nodeType = NodeType.department.ToString();
                    }
                }
                else if (viewModels[i].GetType() == typeof(CirclePersonViewModel))
                {
                    cnd = new CircleNodeData();
                    cnd.nodeId = ((CirclePersonViewModel)viewModels[i]).UserInfo.UserId;
                    cnd.nodeValue = ((CirclePersonViewModel)viewModels[i]).UserInfo.Name;
                    cnd.nodeType = NodeType.user.ToString();
                }
                else if (viewModels[i].GetType() == typeof(CircleDomainCodeViewModel))
                {
                    cnd = new CircleNodeData();
                    cnd.nodeId = ((CircleDomainCodeViewModel)viewModels[i]).id;
                    cnd.nodeValue = ((CircleDomainCodeViewModel)viewModels[i]).name;
                    // Domain codes carry their own codeType string, which is copied as the node
                    // type unchanged.
                    cnd.nodeType = ((CircleDomainCodeViewModel)viewModels[i]).codeType;
                }
                else
                {
                    continue;
                }

                // nodeCompanyId and nodeCompanyName are never set by this method, so they stay
                // null.
                newCd.nodes.Add(cnd);
            }

            return newCd;
        }

        public static CompositeCollection convertCircleTOToCircleViewModel(List<NodeData> data)
        {
            CompositeCollection newModels = new CompositeCollection();

            // Node types outside the listed ones match no branch and are dropped, so the result
            // can hold fewer items than data.
            foreach (NodeData nd in data)
            {
                if (nd.nodeType.Equals(NodeType.department.ToString()) || nd.nodeType.Equals(NodeType.subdepartment.ToString()))
                {
                    CircleDepartmentViewModel newModel = new CircleDepartmentViewModel();
                    newModel.DeptId = nd.nodeId;
                    newModel.DepartmentName = nd.nodeValue;

                    if (nd.nodeType.Equals(NodeType.subdepartment.ToString()))
                    {
                        newModel.IsSubInclude = true;
                    }
                    else
                    {
                        newModel.IsSubInclude = false;
                    }
                    newModels.Add(newModel);
                }
                else if (nd.nodeType.Equals(NodeType.user.ToString()))
                {
                    CirclePersonViewModel newModel = new CirclePersonViewModel();
                    // For users only nodeId is used: the full UserInfoModel comes from the shared
                    // UsersInfoMap keyed by that id, and nodeValue is ignored.
                    newModel.UserInfo = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[nd.nodeId];
                    newModels.Add(newModel);
                }
                else if (nd.nodeType.Equals(NodeType.position.ToString()) || nd.nodeType.Equals(NodeType.grade.ToString()) || nd.nodeType.Equals(NodeType.duty.ToString()) || nd.nodeType.Equals(NodeType.usergroup.ToString()))
                {
                    CircleDomainCodeViewModel newModel = new CircleDomainCodeViewModel();
                    newModel.id = nd.nodeId;
                    newModel.name = nd.nodeValue;
                    newModel.codeType = nd.nodeType;
                    newModels.Add(newModel);
                }
            }

            return newModels;
        }
    }

    class CircleNodeData
    {
        public string nodeId { get; set; }
        public string nodeType { get; set; }
        public string nodeCompanyId { get; set; }
        public string nodeCompanyName { get; set; }
        public string nodeValue { get; set; }
    }
}
