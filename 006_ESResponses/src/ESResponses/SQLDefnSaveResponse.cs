/*
 * Three serializable replies, for SQLDefn saves and stored procedure definition saves and deletes,
 * none adding members to ESBaseResponse.
 */
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    [DataContract]
    public class SQLDefnSaveResponse : ESBaseResponse
    { }

    [DataContract]
    public class SQLStoredProcedureDefnSaveResponse : ESBaseResponse
    { }

	[DataContract]
    public class SQLStoredProcedureDefnDeleteResponse : ESBaseResponse
    { }
}
