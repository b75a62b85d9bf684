/*
 * Owns three native strings and a native Language object, and GetObject exposes the Language
 * pointer while this object keeps ownership. Dispose(true) reaches Release, which hands each
 * non-null string to giw with flag 1. It then runs gfz on the Language, reinterpreted as a
 * JsonDictionary, before giz receives it with flag 1. Each field is nulled after its block, so a
 * repeated Dispose does nothing.
 */
namespace EvviTix.ES.Managed
{
    using System;
    using System.Data.Odbc;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using EvviTix.ES.Utils;

    public class LanguageNet : IDisposable
    {
        private unsafe NativeString* _filename;
        private unsafe NativeString* _prefix;
        private unsafe NativeString* _region;
        private unsafe Language* _language;
        /// <summary>
        /// Null once Release has run. Callers must not use it after Dispose.
        /// </summary>
        public unsafe Language* GetObject()
        {
            Language* languagePtr;
            languagePtr = this._language;
            return languagePtr;
        }

        /// <summary>
        /// Each native string is freed only when its field is non-null. The fields are cleared
        /// afterwards.
        /// </summary>
        private unsafe void Release()
        {
            Language* languagePtr;
            NativeString* bxPtr;
            NativeString* bxPtr2;
            NativeString* bxPtr3;
            // The comparison with 0L repeats the null test, so each block runs for exactly the
            // non-null pointers.
            if ((this._filename != null) && (((long) this._filename) != 0L))
            {
                bxPtr3 = this._filename;
                Module1.giw(bxPtr3, (uint) 1);
                this._filename = null;
            }
            if ((this._prefix != null) && (((long) this._prefix) != 0L))
            {
                bxPtr2 = this._prefix;
                Module1.giw(bxPtr2, (uint) 1);
                this._prefix = null;
            }
            if ((this._region != null) && (((long) this._region) != 0L))
            {
                bxPtr = this._region;
                Module1.giw(bxPtr, (uint) 1);
                this._region = null;
            }
            if ((this._language != null) && (((long) this._language) != 0L))
            {
                // gfz runs on the object before giz is given the pointer with flag 1. The field is
                // cleared last.
                Module1.gfz((JsonDictionary*) this._language);
                languagePtr = this._language;
                Module1.giz(languagePtr, (uint) 1);
                this._language = null;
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
