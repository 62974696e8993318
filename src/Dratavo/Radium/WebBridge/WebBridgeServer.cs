/*
 * Runs a loopback-only HTTP server on WebSocketSharp that serves two embedded HTML pages and the
 * JSON routes declared by attributed controller classes. AddController reflects over a controller
 * type once, creating one shared instance and a table of (path, method) routes. Start binds the
 * server and wires up the GET, POST and OPTIONS handlers. OnRequest serves static pages first,
 * then applies CheckSecurity and finds the controller and route by path prefix. It deserializes an
 * optional JSON body into the route's single parameter, invokes the method and writes the result
 * as JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.BugReporting;
using Newtonsoft.Json;
using WebSocketSharp.Net;
using WebSocketSharp.Server;

namespace Dratavo.Radium.WebBridge
{
    public class WebBridgeServer : BaseSingleton<WebBridgeServer>
    {
        /// <summary>
        /// First of the ten consecutive ports that Start tries.
        /// </summary>
        private const int DefaultPort = 8849;
        private static readonly LogCategory Logger = new LogCategory("WebBridge");
        private HttpServer _server;
        /// <summary>
        /// Static responses keyed by lowercase request path; filled by Start and checked before any
        /// security check.
        /// </summary>
        private ConcurrentDictionary<string, byte[]> _static = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// Registered controllers keyed by their ControllerAttribute path; OnRequest treats each
        /// key as a prefix of the request path.
        /// </summary>
        private ConcurrentDictionary<string, ControllerItem> _controllers = new ConcurrentDictionary<string, ControllerItem>();
        /// <summary>
        /// Exact scheme-and-authority strings that an Origin or Referer must match. The value
        /// compared is lowercased, so entries only match if they are lowercase.
        /// </summary>
        private static readonly string[] DomainWhitelist = new string[] { "https://app.streamhost.example", "https://portal.streamhost.example" };

        /// <summary>
        /// Reads the live server, so it is only usable after Start or TryStart has created one.
        /// </summary>
        public int Port
        {
            get
            {
                return _server.Port;
            }
        }

        public WebBridgeServer() : base()
        {

        }

        public bool Start(int port = DefaultPort)
        {
            // A second call on a server that is already listening returns early, so the handlers
            // are not attached twice.
            if(_server != null && _server.IsListening)
            {
                Logger.Warn("Web bridge already running");
                return true;
            }

            // Tries DefaultPort through DefaultPort + 9 and stops at the first that listens. Each
            // attempt replaces _server, so afterwards it holds the last server tried.
            for(int i = DefaultPort; i < DefaultPort + 10; i++)
            {
                if(TryStart(i))
                {
                    break;
                }
            }

            // Reached when all ten ports failed; an automatic bug report is submitted and the
            // caller gets false.
            if(_server == null || !_server.IsListening)
            {
                BugReportingHelper.SafelySubmitAutoReport(new Exception("Web bridge is not listening"), "WebBridge", "WebBridge-NotListening");
                return false;
            }

            // Handlers are attached only once a server is listening; GET and POST share OnRequest.
            _server.OnGet += OnRequest;
            _server.OnPost += OnRequest;
            _server.OnOptions += OnOptions;
            // Rebuilt on every successful start. ExtractResource returns null for a missing
            // resource, and WriteContent then throws for that path, which OnRequest turns into a
            // 500.
            _static.Clear();
            _static["/"] = ExtractResource("index.html");
            _static["/test"] = ExtractResource("test.html");
            return true;
        }

        private bool TryStart(int port = 0, bool secure = false)
        {
            try
            {
                // Binds to the IPv4 loopback address only, so the server is not reachable from
                // other machines.
                _server = new HttpServer(IPAddress.Parse("127.0.0.1"), port, secure);
                var log = _server.Log;
                if(log != null)
                {
                    // Sends the library's own log lines through Log into this category.
                    log.Output = Log;
                }
                _server.Start();

                if(_server.IsListening)
                {
                    Logger.Info("Web Bridge listening", new { Port, Uris = _server.WebSocketServices.Paths.ToList() });
                    return true;
                }
            }
            catch(Exception e)
            {
                // A failed attempt is logged and returns false, and Start moves on to the next
                // port.
                Dratavo.Logging.Logger.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Log output hook for WebSocketSharp; the file argument is ignored and null entries are
        /// dropped.
        /// </summary>
        private static void Log(WebSocketSharp.LogData data, string file)
        {
            if(data == null)
            {
                return;
            }
            var method = GetLogMethod(data.Level);
            Logger.Log(method, data.Date, data.Exception, data.Message);
        }

        /// <summary>
        /// Maps library levels to Dratavo levels: Warn becomes Warning, Error and Fatal both become
        /// Error, and Info or any other level becomes Log.
        /// </summary>
        private static Dratavo.Logging.LogLevel GetLogMethod(WebSocketSharp.LogLevel level)
        {
            switch(level)
            {
                case WebSocketSharp.LogLevel.Debug:
                    return Logging.LogLevel.Debug;
                case WebSocketSharp.LogLevel.Trace:
                    return Logging.LogLevel.Trace;
                case WebSocketSharp.LogLevel.Warn:
                    return Logging.LogLevel.Warning;
                case WebSocketSharp.LogLevel.Error:
                case WebSocketSharp.LogLevel.Fatal:
                    return Logging.LogLevel.Error;
                default:
                    return Logging.LogLevel.Log;
            }
        }

        /// <summary>
        /// Registers a controller type. The type needs ControllerAttribute, a parameterless
        /// constructor and ApiController as a base, and each public instance method with
        /// RouteAttribute becomes a route.
        /// </summary>
        public void AddController(Type type)
        {
            var controllerAttr = type.GetCustomAttributes(typeof(ControllerAttribute), true).FirstOrDefault() as ControllerAttribute;
            if(controllerAttr == null)
            {
                throw new Exception("Class is not attributed with Controller attribute.");
            }

            var controller = Activator.CreateInstance(type) as ApiController;
            if(controller == null)
            {
                throw new Exception("Failed to create controller instance.");
            }
            var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            var controllerItem = new ControllerItem
            {
                Controller = controller,
                Path = controllerAttr.Path
            };
            // A path that is already registered is left unchanged, so the first controller for a
            // path wins and later calls are ignored without error.
            if(_controllers.ContainsKey(controllerItem.Path))
            {
                return;
            }
            controllerItem.Routes = new Dictionary<Tuple<string, HttpMethod>, RouteItem>();
            foreach(var method in methods)
            {
                var routeAttr = method.GetCustomAttributes(typeof(RouteAttribute), true).FirstOrDefault() as RouteAttribute;
                if(routeAttr == null)
                {
                    continue;
                }
                // Route methods may take at most one parameter, which OnRequest fills from the
                // JSON body. Throwing here leaves nothing registered for this controller.
                if(method.GetParameters().Count() > 1)
                {
                    throw new Exception("Too many parameters on route method.");
                }
                // Dictionary.Add throws on a second method with the same path and HTTP method,
                // which also aborts registration.
                controllerItem.Routes.Add(new Tuple<string, HttpMethod>(routeAttr.Path, routeAttr.Method), new RouteItem
                {
                    MethodInfo = method,
                    ContentType = routeAttr.ContentType
                });
            }
            // Published only after all routes are built, so OnRequest never sees a half-filled
            // route table.
            _controllers[controllerItem.Path] = controllerItem;
        }

        /// <summary>
        /// Returns false after sending a 403 when the request fails either check; callers must stop
        /// handling the request then.
        /// </summary>
        private bool CheckSecurity(HttpRequestEventArgs e)
        {
            if(e.Request.UserHostAddress != e.Request.UserHostName)
            {
                Logger.Error("Security check failed on header, blocking request.");
                BlockRequest(e);
                return false;
            }
            // The Referer is the fallback, and a non-empty Origin header replaces it. An Origin
            // that is not a valid URI is logged and leaves the Referer in place.
            var referrer = e.Request.UrlReferrer;
            try
            {
                var origin = e.Request.Headers.Get("Origin");
                if(!string.IsNullOrWhiteSpace(origin))
                {
                    referrer = new Uri(origin);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Failed to get origin for security check.");
            }

            // Reduces the URI to scheme, host and any port, lowercased, so paths are ignored. With
            // neither Origin nor Referer the host is null and the whitelist check fails.
            var host = referrer?.GetLeftPart(UriPartial.Authority).ToLowerInvariant();
            if(!DomainWhitelist.Contains(host))
            {
                Logger.Error("Security check failed, blocking request.", new { referrer, host});
                BlockRequest(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends a rejected request with 403 and a fixed allowed origin rather than echoing the
        /// caller's.
        /// </summary>
        private void BlockRequest(HttpRequestEventArgs context)
        {
            context.Response.StatusCode = 403;
            context.Response.Headers["Access-Control-Allow-Origin"] = "https://www.streamhost.example";
            context.Response.Close();
        }

        /// <summary>
        /// Answers CORS preflight requests once CheckSecurity passes. Passing requires an Origin or
        /// Referer URI, so origin is non-null below.
        /// </summary>
        private void OnOptions(object sender, HttpRequestEventArgs e)
        {
            try
            {
                if(!CheckSecurity(e))
                {
                    return;
                }
                var request = e.Request;
                var response = e.Response;

                Uri parsedOrigin;
                var origin = Uri.TryCreate(request.Headers.Get("Origin"), UriKind.Absolute, out parsedOrigin) ? parsedOrigin : request.UrlReferrer;
                response.StatusCode = 200;
                // The allowed origin is built from the Origin header, or the Referer when Origin
                // is absent, and drops any port.
                response.Headers["Access-Control-Allow-Origin"] = origin.Scheme + "://" + origin.Host;
                // Announces only GET and POST, the verbs OnRequest is attached to, and allows only
                // the content-type request header.
                response.Headers["Access-Control-Allow-Methods"] = "GET, POST";
                response.Headers["Access-Control-Allow-Headers"] = "content-type";
                response.Close();
            }
            catch(Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, "WebBridge OPTIONS request failed");
            }
        }

        /// <summary>
        /// Handles GET and POST in order: static page, security check, controller, route, body
        /// binding, invocation and JSON output. Any exception becomes a 500 and a bug report.
        /// </summary>
        private void OnRequest(object sender, HttpRequestEventArgs e)
        {
            Uri url = null;
            try
            {
                var request = e.Request;
                var response = e.Response;
                response.ContentEncoding = Encoding.UTF8;
                url = request.Url;
                // Lowercased so static keys and controller paths match regardless of URL case.
                var path = url.AbsolutePath.ToLowerInvariant();

                // Static pages are returned before CheckSecurity runs, so they need no whitelisted
                // origin.
                if(_static.ContainsKey(path))
                {
                    WriteContent(response, _static[path]);
                    return;
                }

                if(!CheckSecurity(e))
                {
                    return;
                }

                // Drops the leading slash: /game/install becomes game/install, which starts with
                // the key game.
                var routePath = path.Remove(0, 1);
                // Takes the first registered key that is a prefix of the path, in the dictionary's
                // enumeration order.
                var controllerKey = _controllers.Keys.FirstOrDefault(c => routePath.StartsWith(c));
                if(controllerKey == null)
                {
                    response.StatusCode = 404;
                    return; // controller not found
                }
                var controller = _controllers[controllerKey];

                // The verb text must match an HttpMethod name exactly; any other verb makes
                // Enum.Parse throw, which ends in the 500 handler.
                var httpMethod = (HttpMethod) Enum.Parse(typeof(HttpMethod), request.HttpMethod);
                // A route matches when the controller key, a slash and the route path form a
                // prefix of the request path and the verb agrees. For game/install, POST picks
                // (install, POST) and GET picks (install, GET).
                var routeKey = controller.Routes.Keys.FirstOrDefault(r => routePath.StartsWith(controllerKey + "/" + r.Item1) && r.Item2 == httpMethod);
                if(routeKey == null)
                {
                    response.StatusCode = 404;
                    return; // route not found
                }
                var route = controller.Routes[routeKey];
                if(route == null)
                {
                    response.StatusCode = 500;
                    return; // route item is null
                }

                // process route
                response.Headers["Access-Control-Allow-Origin"] = "*";
                response.Headers["X-Frame-Options"] = "DENY";
                response.ContentType = route.ContentType;

                // A request without a positive declared length leaves body null.
                string body = null;
                if(request.ContentLength64 > 0)
                {
                    body = GetBody(request);
                }

                object result;
                var parameters = route.MethodInfo.GetParameters();

                object req = null;
                // A one-parameter route needs a body. A missing body, or JSON that Json.NET cannot
                // convert to the parameter type, gives 406.
                if(parameters.Count() > 0)
                {
                    if(body == null)
                    {
                        response.StatusCode = 406;
                        return;
                    }
                    try
                    {
                        req = JsonConvert.DeserializeObject(body, parameters[0].ParameterType);
                    }
                    catch
                    {
                        response.StatusCode = 406;
                        return;
                    }
                }

                // Invoked on the one controller instance created by AddController, so state such
                // as GameController's install status persists between requests.
                result = route.MethodInfo.Invoke(controller.Controller, req != null ? new object[] { req } : null);
                // A null return writes no body.
                if(result != null)
                {
                    var resultJson = JsonConvert.SerializeObject(result, Formatting.Indented);
                    WriteContent(response, Encoding.UTF8.GetBytes(resultJson));
                }
            }
            catch(Exception ex)
            {
                // Logs the URL if it was read, then submits a report grouped by exception type
                // name, for example WebBridge-ArgumentNullException.
                Dratavo.Logging.Logger.Error(ex, "WebBridge Request Failed", new { url });
                BugReportingHelper.SafelySubmitAutoReport(ex, "WebBridge request failed", "WebBridge-" + ex.GetType().Name);
                e.Response.StatusCode = 500;
            }
        }

        /// <summary>
        /// Copies the array to the stream in chunks of bufferLength bytes through a MemoryStream
        /// wrapper.
        /// </summary>
        internal static void WriteBytes(Stream stream, byte[] bytes, int bufferLength)
        {
            using(var content = new MemoryStream(bytes))
            {
                content.CopyTo(stream, bufferLength);
            }
        }

        private static void WriteContent(
          WebSocketSharp.Net.HttpListenerResponse response,
          byte[] content
        )
        {
            if(response == null)
            {
                throw new ArgumentNullException("response");
            }

            if(content == null)
            {
                throw new ArgumentNullException("content");
            }

            // Empty content closes the response with no body; otherwise the length header is set
            // before any bytes are written.
            var len = content.LongLength;
            if(len == 0)
            {
                response.Close();

                return;
            }

            response.ContentLength64 = len;

            var output = response.OutputStream;
            if(len <= Int32.MaxValue)
            {
                output.Write(content, 0, (int) len);
            }
            else
            {
                WriteBytes(output, content, 1024);
            }

            // Closing the output stream finishes the response.
            output.Close();
        }

        /// <summary>
        /// Reads the embedded resource named by the assembly name plus .WebBridge.Resources. plus
        /// the file name, and returns null if no such resource exists.
        /// </summary>
        private static byte[] ExtractResource(string filename)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using(Stream resFilestream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".WebBridge.Resources." + filename))
            {
                if(resFilestream == null)
                {
                    return null;
                }
                // The buffer is sized from the stream length and filled by one Read call.
                var ba = new byte[resFilestream.Length];
                resFilestream.Read(ba, 0, ba.Length);
                return ba;
            }
        }

        /// <summary>
        /// Reads the whole body as text in the request's declared encoding; disposing the reader
        /// also disposes the request's input stream.
        /// </summary>
        private static string GetBody(WebSocketSharp.Net.HttpListenerRequest request)
        {
            using(var ms = request.InputStream)
            {
                using(var reader = new StreamReader(ms, request.ContentEncoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// OnRequest parses these from the request verb text by name, so the member names must stay
    /// uppercase.
    /// </summary>
    public enum HttpMethod
    {
        CONNECT,
        DELETE,
        GET,
        HEAD,
        OPTIONS,
        POST,
        TRACE
    }
}
