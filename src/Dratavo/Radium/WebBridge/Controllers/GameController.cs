/*
 * Adds three routes to the web bridge: a POST that raises a desktop command, and a GET and a POST
 * on install that read and start a simulated install. The install runs as a background task that
 * updates one shared InstallStatus object. GET returns that same object, so callers poll it for
 * progress; it is null before the first install.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.Desktop;

namespace Dratavo.Radium.WebBridge.Controllers
{
    [Controller("game")]
    public class GameController : ApiController
    {
        private InstallStatus _status;

        [Route("open", HttpMethod.POST)]
        public bool OpenFuel()
        {
            DesktopServiceManager.Commands.RaiseCommandReceived("gamelibrary", "open");
            return true;
        }

        [Route("install", HttpMethod.GET)]
        public InstallStatus GetInstallStatus()
        {
            return _status;
        }

        [Route("install", HttpMethod.POST)]
        public InstallStatus InstallGame(InstallRequest request)
        {
            // While an install is still under way, the existing status is returned and no second
            // task starts.
            if(_status != null && _status.Progress < 100)
            {
                return _status;
            }

            _status = new InstallStatus
            {
                Status = "Downloading " + request.Game + "...",
                Progress = 0
            };
            Console.WriteLine(_status.Status);
            // Runs 101 steps of 250 ms each, so Progress reaches 50 after about 12.75 seconds and
            // 100 after about 25. The text switches from downloading to installing at step 50.
            Task.Factory.StartNew(() =>
            {
                for(var i = 0; i <= 100; i++)
                {
                    Thread.Sleep(250);
                    if(i == 50)
                    {
                        _status.Status = "Installing " + request.Game + "...";
                    }
                    _status.Progress = i;
                }
                _status.Status = "Successfully installed " + request.Game;
            });
            return _status;
        }
    }

    public class InstallStatus
    {
        public string Status { get; set; }
        public int Progress { get; set; }
    }
}
