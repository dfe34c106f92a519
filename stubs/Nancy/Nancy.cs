// Stand-in for the Nancy web framework (not served on NuGet): modules with a route table, request data,
// responses and status codes, as RalmeNex's remote control and GridManager call them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        BadRequest = 400,
        Forbidden = 403,
        NotFound = 404,
        InternalServerError = 500
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public Action<Stream> Contents { get; set; } = s => { };

        public static implicit operator Response(HttpStatusCode statusCode) => new Response { StatusCode = statusCode };
        public static implicit operator Response(string body) => new Response
        {
            Contents = s => { var b = Encoding.UTF8.GetBytes(body); s.Write(b, 0, b.Length); }
        };

        internal static Response From(object result)
        {
            switch (result)
            {
                case Response r: return r;
                case HttpStatusCode c: return c;
                case null: return HttpStatusCode.OK;
                default: return result.ToString();
            }
        }
    }

    /// <summary>Case-insensitive name → string bag, readable as <c>bag.name</c> or <c>bag["name"]</c>.</summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string name]
        {
            get { string v; return values.TryGetValue(name, out v) ? v : null; }
            set { values[name] = value; }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = this[Convert.ToString(indexes[0])];
            return true;
        }
    }

    public class RequestHeaders
    {
        public string UserAgent { get; internal set; }
        internal NameValueCollection Values = new NameValueCollection();

        /// <summary>The values of one header; none when the request did not send it.</summary>
        public IEnumerable<string> this[string name] => Values.GetValues(name) ?? new string[0];
    }

    public class Request
    {
        public dynamic Query { get; internal set; } = new DynamicDictionary();
        public dynamic Form { get; internal set; } = new DynamicDictionary();
        public RequestHeaders Headers { get; internal set; } = new RequestHeaders();
    }

    internal class Route
    {
        public string Method;
        public string[] Segments;
        public Func<object, CancellationToken, Task<object>> Action;

        /// <summary>Null when the path does not fit; otherwise the captured {name} values (URL-decoded).</summary>
        public DynamicDictionary Match(string[] rawSegments, out int score)
        {
            score = 0;
            if (rawSegments.Length != Segments.Length)
                return null;
            var parameters = new DynamicDictionary();
            for (int i = 0; i < Segments.Length; i++)
            {
                string value = Uri.UnescapeDataString(rawSegments[i]);
                if (Segments[i].StartsWith("{") && Segments[i].EndsWith("}"))
                    parameters[Segments[i].Substring(1, Segments[i].Length - 2)] = value;
                else if (string.Equals(Segments[i], value, StringComparison.OrdinalIgnoreCase))
                    score++;
                else
                    return null;
            }
            return parameters;
        }
    }

    public abstract class NancyModule
    {
        internal readonly List<Route> Routes = new List<Route>();

        public Request Request { get; set; }

        public void Get(string path, Func<dynamic, object> action)
        {
            AddRoute("GET", path, (p, ct) => Task.FromResult(action(p)));
        }

        public void Get<T>(string path, Func<dynamic, CancellationToken, Task<T>> action)
        {
            AddRoute("GET", path, async (p, ct) => (object)await action(p, ct).ConfigureAwait(false));
        }

        public void Post(string path, Func<dynamic, object> action)
        {
            AddRoute("POST", path, (p, ct) => Task.FromResult(action(p)));
        }

        private void AddRoute(string method, string path, Func<object, CancellationToken, Task<object>> action)
        {
            Routes.Add(new Route { Method = method, Segments = SplitPath(path), Action = action });
        }

        internal static string[] SplitPath(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
    }
}

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        protected virtual void ConfigureApplicationContainer(Nancy.TinyIoc.TinyIoCContainer container)
        {
        }

        internal void Initialise()
        {
            ConfigureApplicationContainer(new Nancy.TinyIoc.TinyIoCContainer());
        }
    }
}
