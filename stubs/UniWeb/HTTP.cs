// Stand-in for the UniWeb HTTP library: requests sent with HttpClient, each response handed to its
// callback on the main thread in a later frame (UnityEngine.Host).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
    public class Request
    {
        public string method;
        public string uri;
        public byte[] bytes;
        public string contentType;

        /// <summary>POST of the form, url-encoded.</summary>
        public Request(string uri, WWWForm form) : this("POST", uri, form.data, "application/x-www-form-urlencoded")
        {
        }

        public Request(string method, string uri, byte[] bytes = null, string contentType = "application/json")
        {
            this.method = method;
            this.uri = uri;
            this.bytes = bytes;
            this.contentType = contentType;
        }
    }

    public class Response
    {
        /// <summary>HTTP status; 0 when no answer came.</summary>
        public int status;
        public byte[] Bytes = new byte[0];
        /// <summary>Why no answer came, else null.</summary>
        public Exception exception;

        public string Text { get { return System.Text.Encoding.UTF8.GetString(Bytes); } }
    }

    public class UniWeb
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        static UniWeb instance;

        public static UniWeb Instance
        {
            get
            {
                if (instance == null) instance = new UniWeb();
                return instance;
            }
        }

        public void Send(Request request, Action<Response> callback)
        {
            var task = Fetch(request);
            Host.Later(task, () => callback(task.Result));
        }

        static async Task<Response> Fetch(Request request)
        {
            var response = new Response();
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(request.method), request.uri);
                if (request.bytes != null)
                {
                    message.Content = new ByteArrayContent(request.bytes);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", request.contentType);
                }
                using (var answer = await client.SendAsync(message))
                {
                    response.status = (int)answer.StatusCode;
                    response.Bytes = await answer.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception e)
            {
                response.exception = e;
            }
            return response;
        }
    }
}
