/*
 * Lists the kinds of organization tree node, such as users and departments.
 */
namespace GroupOffice.AlimTalk.TransObject
{
    public enum NodeType
    {
        position, grade, duty, usergroup, user, department, subdepartment
    }
}
