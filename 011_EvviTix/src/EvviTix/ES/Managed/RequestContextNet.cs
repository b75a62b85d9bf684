/*
 * Holds per-request state: the user id, a native RequestContext pointer, the published views, a
 * data table and a flag for view extracts. Unlike the other wrappers it does not implement
 * IDisposable and frees nothing.
 */
namespace EvviTix.ES.Managed
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using EvviTix.ES.Objects;

    public class RequestContextNet
    {
        private string _userId;
        private unsafe RequestContext* _context;
        private List<ESObjects.ESViewDefn> _publishedViews;
        private ESObjects.ESDataTable _esDataTable;
        private bool _enableViewExtracts;
        public string UserId
        {
            get => this._userId;
        }

        public List<ESObjects.ESViewDefn> PublishedViews
        {
            // The setter stores the caller's list reference, so later changes made through either
            // side are seen by both.
            get => this._publishedViews;
            set => this._publishedViews = value;
        }

        public ESObjects.ESDataTable DataTable
        {
            get => this._esDataTable;
            set => this._esDataTable = value;
        }

        public bool EnableViewExtracts
        {
            // The bool crosses to native code as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get => this._enableViewExtracts;
            [param: MarshalAs(UnmanagedType.U1)]
            set => this._enableViewExtracts = value;
        }

        public unsafe RequestContext* GetObject()
        {
            RequestContext* contextPtr;
            contextPtr = this._context;
            return contextPtr;
        }
    }
}
