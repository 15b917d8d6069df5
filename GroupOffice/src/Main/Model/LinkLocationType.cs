/*
 * Three link target kinds, NEW, SELF and EXE, fixed at 0 to 2.
 */
namespace GroupOffice.Main.Model
{
    public enum LinkLocationType
    {
        NEW = 0,
        SELF = 1,
        EXE = 2
    }
}
