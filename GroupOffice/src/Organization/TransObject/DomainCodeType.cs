/*
 * Organization code categories with fixed values: grade 0, position 1, duty 2.
 */
namespace GroupOffice.Organization.TransObject
{
    public enum DomainCodeType
    {
        GRADE = 0,
        POSITION = 1,
        DUTY = 2
    }
}
