// Stand-in for the engine's web requests: no connection is ever made; each request sent logs where it would go and its sections, then ends at once with a connection error.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data) : this(name, data, null) { }
        public MultipartFormDataSection(string name, string data, string contentType)
        {
            sectionName = name; sectionData = Encoding.UTF8.GetBytes(data ?? ""); this.contentType = contentType;
        }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name; sectionData = data; this.fileName = fileName; this.contentType = contentType;
        }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        /// <summary>
        /// Stored only. No request runs here, so the timeout never applies.
        /// </summary>
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        internal List<IMultipartFormSection> m_Form;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        /// <summary>
        /// The sections are only kept for the log in SendWebRequest. Unity instead encodes them
        /// into a multipart body with a boundary.
        /// </summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) =>
            new UnityWebRequest(uri, "POST") { m_Form = multipartFormSections };

        // This machine makes no connections: the request is logged and fails at once.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var log = new StringBuilder($"Web request not sent (no connection is made): {method} {url}");
            if (m_Form != null)
            {
                foreach (IMultipartFormSection section in m_Form)
                {
                    if (section.fileName != null)
                        log.Append($"\n- {section.sectionName}: file {section.fileName} ({section.contentType}, {section.sectionData?.Length ?? 0} bytes)");
                    else
                        log.Append($"\n- {section.sectionName}: {Encoding.UTF8.GetString(section.sectionData)}");
                }
            }
            Debug.Log(log.ToString());
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
            isDone = true;
            var op = new UnityWebRequestAsyncOperation();
            op.Complete();
            return op;
        }
        /// <summary>
        /// Does nothing here, since a sent request has already finished. In Unity it stops a
        /// request still in flight.
        /// </summary>
        public void Abort() { }
        /// <summary>
        /// Frees nothing here. In Unity it releases the request's native resources and handlers.
        /// </summary>
        public void Dispose() { }
        public override string ToString() => $"{method} {url}";
    }
}

namespace UnityEngine.Networking.PlayerConnection
{
    // Stand-in for the engine's editor connection: there is no editor to connect to.
    public class PlayerConnection : ScriptableObject
    {
        static PlayerConnection s_Instance;
        public static PlayerConnection instance => s_Instance ??= CreateInstance<PlayerConnection>();
    }
}
