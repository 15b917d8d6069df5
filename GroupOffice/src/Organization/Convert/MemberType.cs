/*
 * Three member roles: manager, sub-manager and plain member.
 */
using System;

namespace GroupOffice.Organization.Convert
{
    public enum MemberType
    {
        MANAGER,

        SUB_MANAGER,

        MEMBER
    }
}
