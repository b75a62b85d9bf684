/*
 * Wraps a native Config and a native filename string behind IDisposable. GetObject hands the raw
 * Config pointer to other wrappers, such as the ReadConfig methods of DataCacheNet and LoggerNet,
 * while this object keeps ownership. Dispose(true) leads to Release, which nulls each field after
 * handing it off, so a second Dispose skips both blocks.
 */
namespace EvviTix.ES.Managed
{
    using System;
    using System.Data.Odbc;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using EvviTix.ES.Utils;

    public partial class ConfigNet : IDisposable
    {
        private unsafe NativeString* _filename;
        private unsafe Config* _config;
        /// <summary>
        /// Returns the pointer without handing over ownership. It is null after Release, so callers
        /// must not keep it past this object's lifetime.
        /// </summary>
        public unsafe Config* GetObject()
        {
            Config* configPtr;
            configPtr = this._config;
            return configPtr;
        }

        private unsafe void Release()
        {
            NativeString* bxPtr;
            Config* configPtr;
            if (this._filename != null)
            {
                bxPtr = this._filename;
                Module1.giw(bxPtr, (uint) 1);
            }
            this._filename = null;
            if (this._config != null)
            {
                // ggd runs on the config before gix receives the pointer with flag 1. The field is
                // cleared only after both calls.
                Module1.ggd(this._config);
                configPtr = this._config;
                Module1.gix(configPtr, (uint) 1);
            }
            this._config = null;
            GC.KeepAlive(this);
        }

        public void UpdateConfig(ESObjects.ESConfig ManagedConfig, string ConnectionName)
        {
            this.UpdateConfig(ManagedConfig, ConnectionName, false);
        }

        public unsafe void Save()
        {
            // The config pointer is reinterpreted as a JsonDictionary pointer for kyc. Once
            // Release has run, kyc receives null.
            Module1.kyc((JsonDictionary*) this._config);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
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
