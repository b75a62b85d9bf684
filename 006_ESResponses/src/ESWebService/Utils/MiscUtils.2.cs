using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace ESWebService.Utils
{
    public static partial class MiscUtils
    {
        /// <summary>
        /// Any format other than Json is serialized as namespace-free XML.
        /// </summary>
        public static string ObjectToString(this object instance, ESObjects.OutputFormat format)
        {
            if (format == ESObjects.OutputFormat.Json)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Raises the default JSON length limit so large results do not throw.
                serializer.MaxJsonLength = int.MaxValue;

                return serializer.Serialize(instance);
            }
            else
            {
                using (var stream = RenneNia.NamespacelessXmlSerializer.Serialize(instance, instance.GetType()))
                    return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// One shared Random instance; System.Random is not thread-safe, so concurrent calls can
        /// corrupt its state.
        /// </summary>
        private static readonly Random _random = new Random();
        public static int Random()
        {
            return _random.Next();
        }

        public static string GetJson(object obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;

            return serializer.Serialize(obj);
        }

        /// <summary>
        /// Returns a read end at once while writeAction fills the pipe on a pool thread. The
        /// completion handler runs only if writeAction does not throw, and an exception there is
        /// unhandled on the pool thread.
        /// </summary>
        public static Stream GetPipedStream(this Action<Stream> writeAction, Action<String> completionHandler, String methodName)
        {
            var pipeServer = new AnonymousPipeServerStream();
            pipeServer.ReadMode = PipeTransmissionMode.Byte;
            // The reading end is made before the writer starts, which may finish and close the
            // pipe first.
            var pipeClient = new AnonymousPipeClientStream(PipeDirection.In, pipeServer.ClientSafePipeHandle);

            ThreadPool.QueueUserWorkItem(state =>
            {

                using (pipeServer)
                {
                    writeAction(pipeServer);
                    // Waits until the reader has consumed the data before disposing the write end.
                    // Mono can't wait; there a closed write end keeps its unread data for the reader.
                    try { pipeServer.WaitForPipeDrain(); } catch (PlatformNotSupportedException) { }
                }

                // After everything is written sucessfully, initiate the callback if applicable
                if (completionHandler != null)
                    completionHandler(methodName);
            });
            return pipeClient;
        }

        /// <summary>
        /// Looks up the operation by its name on the instance type by reflection; an overloaded or
        /// missing name makes GetMethod fail.
        /// </summary>
        /// <summary>
        /// Text encrypted with a password: AES with a PBKDF2 key from the password and salt (a
        /// fixed salt when null), and the IV given or else stored before the ciphertext, which is
        /// base64 when isBase64 is set and Latin-1 bytes otherwise.
        /// </summary>
        public static string Decrypt(string cipherText, string password, byte[] salt, byte[] iv, bool isBase64)
        {
            byte[] data = isBase64 ? Convert.FromBase64String(cipherText) : System.Text.Encoding.GetEncoding(28591).GetBytes(cipherText);
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var key = new System.Security.Cryptography.Rfc2898DeriveBytes(password, salt ?? System.Text.Encoding.UTF8.GetBytes("ESWebService.Salt"), 1000))
            {
                aes.Key = key.GetBytes(32);
                int offset = 0;
                if (iv == null)
                {
                    iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    offset = iv.Length;
                }
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return System.Text.Encoding.UTF8.GetString(plain);
                }
            }
        }

        public static int GetCollectionIndex(string collectionName, string path)
        {
            return RenneNia.MiscUtils.GetCollectionIndex(collectionName, path);
        }

        public static void SetObjectProperty(string path, object obj, object value)
        {
            RenneNia.MiscUtils.SetObjectProperty(path, obj, value);
        }

        public static Object InvokeOperation(Object instance, Object[] webParams)
        {
            // Get session manager and check for running threads
            String methodName = HttpUtils.GetOperationName();
            RenneNia.ParameterList parameters = new RenneNia.ParameterList(instance.GetType().GetMethod(methodName).GetParameters(), webParams);

            ESSession session = null;
            // Dont error out if we're just checking if the session is connected.
            bool throwExceptionIfBusy = methodName.ToLower() != "tm1isconnected";

            session = Global.ESSessionGet(HttpContext.Current, methodName, parameters, throwExceptionIfBusy);

            // Hackish way to get around busy threads when checking if session connected
            // If the session hasnt been returned but its the TM1IsConnected method, just return not connected.
            if (session == null && !throwExceptionIfBusy)
            {
                ESResponses.TM1IsConnectedResponse response = new ESResponses.TM1IsConnectedResponse();
                return MiscUtils.GetPipedStream(delegate (Stream s)
                {
                    StreamWriter writer = new StreamWriter(s);
                    writer.AutoFlush = true;
                    try
                    {
                        writer.WriteLine(MiscUtils.GetJson(response));
                    }
                    catch (System.Exception)
                    {
                    }
                }, null, "");
            }
            return session.ESManager.Invoke(methodName, parameters);
        }
    }
}
