/*
 * Chat kinds, single or multi, each tagged with a one-letter Description code.
 */
using System;

namespace GroupOffice.Define
{
    public enum ChatType
    {
        [System.ComponentModel.Description("S")]
        Single,
        [System.ComponentModel.Description("M")]
        Multi
    }
}
