using System;
using System.Collections.Generic;

namespace RenneNia
{
    /// <summary>
    /// An error with its code and message; a default Error is a success. ErrorList holds the
    /// errors gathered under it.
    /// </summary>
    [Serializable]
    public class Error
    {
        public Error()
        {
            Success = true;
            Code = "";
            Message = "";
        }

        public Error(string code, string message)
        {
            Success = false;
            Code = code;
            Message = message;
        }

        public Error(string code, string message, Exception exception) : this(code, message)
        {
            Exception = exception;
        }

        public bool Success { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        [NonSerialized]
        private Exception _exception;
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore, Newtonsoft.Json.JsonIgnore]
        public Exception Exception { get { return _exception; } set { _exception = value; } }
        public List<Error> ErrorList { get; set; }

        public override string ToString()
        {
            return String.IsNullOrEmpty(Code) ? Message : Code + ": " + Message;
        }
    }

    /// <summary>
    /// The errors collected while a batch of operations runs.
    /// </summary>
    [Serializable]
    public class ErrorList
    {
        public ErrorList()
        {
            List = new List<Error>();
        }

        public List<Error> List { get; set; }
    }
}
