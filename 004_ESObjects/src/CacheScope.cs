/*
 * Three scopes a cache can have: per session, global, or per user.
 */
using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    public enum CacheScope
    {
        Session, Global, User
    }
}
