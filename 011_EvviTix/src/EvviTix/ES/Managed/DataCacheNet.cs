/*
 * Owns a native DataCache and a native connection-name string. ReadConfig passes a ConfigNet's
 * Config pointer into the cache through lrh, and Shutdown calls lrf. Dispose(true) reaches
 * Release, which calls lrf once more and then DestroyDataCache with flag 1, which runs lre and
 * deletes the 440-byte block. Every call on the cache checks the field first, so after Release
 * these calls do nothing.
 */
namespace EvviTix.ES.Managed
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using EvviTix.ES.Cache;

    public class DataCacheNet : IDisposable
    {
        private unsafe NativeString* _connection_name;
        private unsafe DataCache* _cache;
        private List<ESObjects.ESViewDefn> _publishedViews;
        public unsafe void ReadConfig(ConfigNet ConfigObj)
        {
            // ConfigObj is touched only when the cache exists. In that case a null ConfigObj
            // throws NullReferenceException, and a disposed one passes a null Config pointer.
            if (this._cache != null)
            {
                Module1.lrh((DataCache*) this._cache, ConfigObj.GetObject());
            }
            GC.KeepAlive(this);
        }

        public unsafe DataCache* GetObject()
        {
            DataCache* cachePtr;
            cachePtr = this._cache;
            return cachePtr;
        }

        public unsafe void Shutdown()
        {
            // Shutdown leaves _cache set, so a later Release still calls lrf and then destroys the
            // cache.
            if (this._cache != null)
            {
                Module1.lrf((DataCache*) this._cache);
            }
            GC.KeepAlive(this);
        }

        private unsafe void Release()
        {
            DataCache* cachePtr;
            NativeString* bxPtr;
            if (this._connection_name != null)
            {
                bxPtr = this._connection_name;
                Module1.giw(bxPtr, (uint) 1);
                this._connection_name = null;
            }
            if (this._cache != null)
            {
                // lrf runs before DestroyDataCache. Flag 1 makes DestroyDataCache delete the block
                // after lre, and the field is then nulled so a repeated Release skips this branch.
                Module1.lrf((DataCache*) this._cache);
                cachePtr = this._cache;
                Module1.DestroyDataCache(cachePtr, (uint) 1);
                this._cache = null;
            }
            GC.KeepAlive(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
