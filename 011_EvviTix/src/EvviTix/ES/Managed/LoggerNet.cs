/*
 * Owns a native TraceLog. ReadConfig feeds it a ConfigNet's Config pointer through kxq, and
 * GetObject exposes the raw pointer without giving up ownership. Dispose(true) reaches Release.
 */
namespace EvviTix.ES.Managed
{
    using System;
    using System.Data.Odbc;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using EvviTix.ES.Log;

    public class LoggerNet : IDisposable
    {
        private unsafe TraceLog* _logger;
        public unsafe void ReadConfig(ConfigNet ConfigObj)
        {
            // ConfigObj is read only when the logger exists, so a null ConfigObj throws only then.
            // A disposed ConfigObj supplies a null Config pointer.
            if (this._logger != null)
            {
                Module1.kxq((TraceLog*) this._logger, ConfigObj.GetObject());
            }
            GC.KeepAlive(this);
        }

        public unsafe TraceLog* GetObject()
        {
            // Null after Release, so callers must not keep it beyond Dispose.
            return this._logger;
        }

        /// <summary>
        /// gge runs on the logger before gjb frees it with flag 1. The field is then cleared.
        /// </summary>
        private unsafe void Release()
        {
            TraceLog* logPtr;
            if (this._logger != null)
            {
                Module1.gge((TraceLog*) this._logger);
                logPtr = this._logger;
                Module1.gjb(logPtr, (uint) 1);
                this._logger = null;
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
