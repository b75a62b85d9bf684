/*
 * Mutable value type carrying two unsigned counts and two flags; defaults are zero and false.
 */
#nullable enable

namespace EvviTix.ES
{
    public struct ESQueryOptions
    {
        public ulong Top;
        public ulong Skip;
        public bool IsPrivateSubset;
        public bool SkipValidation;
    }
}
