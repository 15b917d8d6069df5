/*
 * Kinds of note mail window: list, read, write, preview, direct write.
 */
namespace GroupOffice.NoteMail.Define
{
    public enum NoteWindowType
    {
        LIST,

        READ,

        WRITE,

        PREVIEW,

        WRITE_DIRECT

    }
}
