using Dratavo.Logging;
using Dratavo.Radium.Networking;
using System;
using System.Net;
using System.Threading;

namespace Dratavo.Radium.Core.DependencyManagement.Tasks
{
    public class CheckAddonConnectionDependencyTask : BaseDependencyTask
    {
        /// <summary>
        /// Register this dependency task.
        /// </summary>
        public CheckAddonConnectionDependencyTask() : base(GetAction())
        { }

        /// <summary>
        /// Get the types of tasks which must complete before we run.
        /// </summary>
        /// <returns>Tasks which must complete before we run.</returns>
        public override Type[] GetPrerequisiteTaskTypes()
        {
            // No prerequisites, so this is a root task that becomes ready as soon as it is linked.
            return new Type[0];
        }

        /// <summary>
        /// Test connection to service.
        /// </summary>
        /// <returns>An action which we can use to test the connection.</returns>
        private static Action<CancellationToken> GetAction()
        {
            // When offline, the action finishes without a request and without throwing. Throwing
            // is the only way it signals a failed check.
            return (token) =>
            {
                // if cancelled, return
                if (token.IsCancellationRequested)
                    return;

                // setup the response
                HttpWebResponse response = null;

                // if we're not offline, try to test a connection
                if (!Networking.NetworkManager.Instance.IsOffline)
                {
                    // get a web client to do a request
                    using (var webClient = HttpHelper.GetWebClient(5))
                    {
                        // Request errors are only logged here, so the status check below makes the
                        // pass or fail decision.
                        try
                        {
                            // setup a request
                            string uri = ServiceConstants.GetServiceUrl(@"");
                            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
                            webRequest.AllowWriteStreamBuffering = false;
                            webRequest.Method = "GET";
                            Logger.Info($"[Connection] Testing HTTP internet connection at: {uri}");
                            // GetResponse throws for error status codes, which leaves response
                            // null and leads to the failure below.
                            response = (HttpWebResponse)webRequest.GetResponse();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "[Connection] HTTP request failed.");
                        }
                    }

                    // if cancelled, return
                    if (token.IsCancellationRequested)
                        return;

                    // make sure we have a positive response
                    if (response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        // Only 200 passes; any other status, or no response at all, fails the
                        // check.
                        Logger.Error("[Connection] Connection test returned invalid response code", new { response?.StatusCode });
                        throw new Exception("Unable to connect to Addon Service.");
                    }
                }
            };
        }
    }
}
