/*
 * Three chat list request kinds, pinned to values 0, 1 and 2.
 */
namespace GroupOffice.Chat
{
    public enum ChatListRequestType
    {

        InIt = 0,

        Reflash = 1,

        More = 2
    }
}
