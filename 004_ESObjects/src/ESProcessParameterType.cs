using System;


namespace ESObjects
{
    public enum ESProcessParameterType
    {
        /// <summary>
        /// Unknown is 0, so an unset value reads as Unknown.
        /// </summary>
        Unknown,Numeric,String
    }
}
