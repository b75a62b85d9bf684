/*
 * Enumerates TM1 connection kinds; Unknown is first, so it is the zero default.
 */
using System;

namespace ESWebService.Utils
{
    public enum TM1ConnType
    {
        Unknown
        , Single
        , Integrated
        , TM1
        , CAMPassport
        , CAMNamespace

    };
}
