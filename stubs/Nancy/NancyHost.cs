// Stand-in for Nancy.Hosting.Self (not served on NuGet): serves the NancyModule subclasses found in the
// loaded assemblies that reference Nancy over System.Net.HttpListener, with a new module instance per request as Nancy does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }

    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; } = new UrlReservations();
    }

    public class NancyHost
    {
        private readonly Uri[] baseUris;
        private readonly HostConfiguration configuration;
        private HttpListener listener;
        private CancellationTokenSource cancellation;
        private List<Tuple<Type, int, Route>> routes;

        public NancyHost(HostConfiguration configuration, params Uri[] baseUris)
        {
            this.configuration = configuration;
            this.baseUris = baseUris;
        }

        public void Start()
        {
            // As Nancy does, only assemblies that reference Nancy are scanned: scanning all would load further assemblies
            // (and run their AssemblyLoad handlers) under the runtime's loader lock while other threads run.
            string nancy = typeof(NancyModule).Assembly.GetName().Name;
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == nancy)).SelectMany(LoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract).ToList();

            var bootstrapperType = types.FirstOrDefault(t => t.IsSubclassOf(typeof(DefaultNancyBootstrapper))) ?? typeof(DefaultNancyBootstrapper);
            ((DefaultNancyBootstrapper)Activator.CreateInstance(bootstrapperType)).Initialise();

            // Route cache: one instance of each module is built once to read its routes.
            routes = new List<Tuple<Type, int, Route>>();
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(NancyModule)) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var module = (NancyModule)Activator.CreateInstance(type);
                for (int i = 0; i < module.Routes.Count; i++)
                    routes.Add(Tuple.Create(type, i, module.Routes[i]));
            }

            // As Nancy's self host does by default, "localhost" is rewritten to "+" (every interface).
            var prefixes = baseUris.Select(uri => uri.Host == "localhost" ? uri.Scheme + "://+:" + uri.Port + uri.AbsolutePath : uri.ToString())
                .Select(prefix => prefix.EndsWith("/") ? prefix : prefix + "/").ToList();
            listener = new HttpListener();
            foreach (var prefix in prefixes)
                listener.Prefixes.Add(prefix);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException) when (configuration.UrlReservations.CreateAutomatically && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Windows refuses the prefixes without a URL reservation: add one for each, then listen again.
                foreach (string prefix in prefixes)
                {
                    var netsh = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("netsh", "http add urlacl url=\"" + prefix + "\" user=\"Everyone\"") { Verb = "runas", UseShellExecute = true });
                    netsh.WaitForExit();
                }
                listener = new HttpListener();
                foreach (var prefix in prefixes)
                    listener.Prefixes.Add(prefix);
                listener.Start();
            }
            cancellation = new CancellationTokenSource();
            Task.Run(() => Listen(listener, cancellation.Token));
        }

        public void Stop()
        {
            cancellation?.Cancel();
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
            listener = null;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private async Task Listen(HttpListener httpListener, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                HttpListenerContext context;
                try { context = await httpListener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { if (token.IsCancellationRequested || !httpListener.IsListening) return; continue; }
                Task.Run(() => Handle(context, token));
            }
        }

        private async Task Handle(HttpListenerContext context, CancellationToken token)
        {
            Response response;
            try
            {
                response = await Dispatch(context.Request, token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                response = e.ToString();
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            try
            {
                var body = new MemoryStream();
                response.Contents(body);
                byte[] bytes = body.ToArray();
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private async Task<Response> Dispatch(HttpListenerRequest httpRequest, CancellationToken token)
        {
            string raw = httpRequest.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string rawPath = q < 0 ? raw : raw.Substring(0, q);
            string[] segments = NancyModule.SplitPath(rawPath);

            Tuple<Type, int, Route> best = null;
            DynamicDictionary parameters = null;
            int bestScore = -1;
            foreach (var route in routes)
            {
                int score;
                if (!string.Equals(route.Item3.Method, httpRequest.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    continue;
                var match = route.Item3.Match(segments, out score);
                if (match != null && score > bestScore)
                {
                    best = route;
                    parameters = match;
                    bestScore = score;
                }
            }
            if (best == null)
                return HttpStatusCode.NotFound;

            var request = new Request
            {
                Query = ToDictionary(q < 0 ? string.Empty : raw.Substring(q + 1)),
                Headers = new RequestHeaders { UserAgent = httpRequest.UserAgent, Values = httpRequest.Headers }
            };
            if (httpRequest.HasEntityBody && (httpRequest.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(httpRequest.InputStream, httpRequest.ContentEncoding))
                    request.Form = ToDictionary(reader.ReadToEnd());
            }

            var module = (NancyModule)Activator.CreateInstance(best.Item1);
            module.Request = request;
            object result = await module.Routes[best.Item2].Action(parameters, token).ConfigureAwait(false);
            return Response.From(result);
        }

        private static DynamicDictionary ToDictionary(string urlEncoded)
        {
            var dictionary = new DynamicDictionary();
            var values = HttpUtility.ParseQueryString(urlEncoded);
            foreach (string key in values.AllKeys)
            {
                if (key != null)
                    dictionary[key] = values[key];
            }
            return dictionary;
        }
    }
}
