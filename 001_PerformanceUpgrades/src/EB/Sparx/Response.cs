using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// The server's answer to a Request. On success result holds the reply's value (hashtable the
    /// same when it is a table); otherwise error holds why the call failed.
    /// </summary>
    public class Response
    {
        public bool sucessful;
        public object result;
        public Hashtable hashtable;
        public object error;

        /// <summary>The server's pushes that came with this reply.</summary>
        public ArrayList async;
    }
}
