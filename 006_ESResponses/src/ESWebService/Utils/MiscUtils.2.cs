using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace ESWebService.Utils
{
    public class MiscUtils
    {
        /// <summary>
        /// Any format other than Json is serialized as namespace-free XML.
        /// </summary>
        public static string ObjectToString(object instance, ESObjects.OutputFormat format)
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
        public static Stream GetPipedStream(Action<Stream> writeAction, Action<String> completionHandler, String methodName)
        {
            var pipeServer = new AnonymousPipeServerStream();
            pipeServer.ReadMode = PipeTransmissionMode.Byte;

            ThreadPool.QueueUserWorkItem(state =>
            {

                using (pipeServer)
                {
                    writeAction(pipeServer);
                    // Waits until the reader has consumed the data before disposing the write end.
                    pipeServer.WaitForPipeDrain();
                }

                // After everything is written sucessfully, initiate the callback if applicable
                if (completionHandler != null)
                    completionHandler(methodName);
            });
            return new AnonymousPipeClientStream(PipeDirection.In, pipeServer.ClientSafePipeHandle);
        }

        public static void PipeWriteLine(StreamWriter writer, String line)
        {
            try
            {
                // Writes only while a reader is connected; write errors after the reader goes away
                // are swallowed.
                if ((writer.BaseStream as AnonymousPipeServerStream).IsConnected)
                    writer.WriteLine(line);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks up the operation by its name on the instance type by reflection; an overloaded or
        /// missing name makes GetMethod fail.
        /// </summary>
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
