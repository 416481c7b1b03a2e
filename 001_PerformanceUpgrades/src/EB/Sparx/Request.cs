using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// One call to the server, made by EndPoint.Get/Post and sent by EndPoint.Service: the data is
    /// sent as the JSON body.
    /// </summary>
    public class Request
    {
        /// <summary>How many more times the call is sent when the server can't be reached or fails.</summary>
        public int numRetries = 2;

        public string method { get; private set; }
        public string path { get; private set; }
        public Hashtable data { get; private set; }

        public Request(string method, string path)
        {
            this.method = method;
            this.path = path;
            data = new Hashtable();
        }

        public void AddData(string key, object value)
        {
            data[key] = value;
        }
    }
}
