using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;

namespace EB.Sparx
{
    /// <summary>
    /// Talks HTTP to the game's server at the base URL: each Request is sent with its data as a
    /// JSON body, and the reply {"result": …, "err": …, "async": [pushes]} is turned into a
    /// Response. Calls are sent off the main thread one at a time, in the order they were made (the
    /// next once the last reply is queued), so replies, and the pushes on them, come in the order the
    /// server made them; Update, called by the Hub once a frame, hands the finished ones to their
    /// callbacks (pushes first, to AsyncReceived).
    /// </summary>
    public class EndPoint
    {
        public const string SessionHeader = "X-Sparx-Session";

        static readonly HttpClient _http = new HttpClient();

        readonly string _url;
        readonly ConcurrentQueue<Done> _finished = new ConcurrentQueue<Done>();
        int _inFlight;
        Task _sending = Task.CompletedTask;

        /// <summary>Given by the server at login, sent with every later call.</summary>
        public string SessionToken;

        /// <summary>Gets the pushes ("to", "message", "payload" tables) that came with a reply.</summary>
        public EB.Action<ArrayList> AsyncReceived;

        public EndPoint(string url)
        {
            _url = url.TrimEnd('/');
        }

        /// <summary>Calls sent and not yet handed to their callbacks.</summary>
        public int InFlight { get { return _inFlight; } }

        public Request Get(string path)
        {
            return new Request("GET", path);
        }

        public Request Post(string path)
        {
            return new Request("POST", path);
        }

        public void Service(Request request, EB.Action<Response> callback)
        {
            string body = JSON.Stringify(request.data);
            string session = SessionToken;
            System.Threading.Interlocked.Increment(ref _inFlight);
            _sending = _sending.ContinueWith(async last =>
            {
                Response response = await Send(request, body, session);
                _finished.Enqueue(new Done(response, callback));
            }).Unwrap();
        }

        public void Update()
        {
            Done done;
            while (_finished.TryDequeue(out done))
            {
                System.Threading.Interlocked.Decrement(ref _inFlight);
                if (done.Response.async != null && done.Response.async.Count > 0 && AsyncReceived != null)
                {
                    AsyncReceived(done.Response.async);
                }
                if (done.Callback != null)
                {
                    done.Callback(done.Response);
                }
            }
        }

        async Task<Response> Send(Request request, string body, string session)
        {
            Response response = new Response();
            for (int attempt = 0; ; attempt++)
            {
                bool canRetry = attempt < request.numRetries;
                try
                {
                    HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.method), _url + request.path);
                    message.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
                    if (!string.IsNullOrEmpty(session))
                    {
                        message.Headers.Add(SessionHeader, session);
                    }
                    using (HttpResponseMessage reply = await _http.SendAsync(message))
                    {
                        int status = (int)reply.StatusCode;
                        if (status >= 500 && canRetry)
                        {
                            continue;
                        }
                        Hashtable envelope = JSON.Parse(await reply.Content.ReadAsStringAsync()) as Hashtable;
                        if (envelope == null)
                        {
                            response.error = "bad reply (HTTP " + status + ")";
                            return response;
                        }
                        response.async = Dot.Array("async", envelope, null);
                        response.error = envelope["err"];
                        if (reply.IsSuccessStatusCode && response.error == null)
                        {
                            response.sucessful = true;
                            response.result = envelope["result"];
                            response.hashtable = response.result as Hashtable;
                        }
                        else if (response.error == null)
                        {
                            response.error = "HTTP " + status;
                        }
                        return response;
                    }
                }
                catch (HttpRequestException e)
                {
                    if (!canRetry)
                    {
                        response.error = e.Message;
                        return response;
                    }
                }
            }
        }

        struct Done
        {
            public readonly Response Response;
            public readonly EB.Action<Response> Callback;

            public Done(Response response, EB.Action<Response> callback)
            {
                Response = response;
                Callback = callback;
            }
        }
    }
}
