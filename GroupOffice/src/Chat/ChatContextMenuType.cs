/*
 * Six chat context menu variants, numbered 0 to 5 explicitly.
 */
namespace GroupOffice.Chat
{
    public enum ChatContextMenuType
    {
        TYPE_SINGLE = 0,

        TYPE_SINGLE_FIRST = 1,

        TYPE_MULTIOFF = 2,

        TYPE_MULTION = 3,

        TYPE_MULTI_FIRST = 4,

        TYPE_PUBSUB = 5
    }
}
