/*
 * Serves bundled content to a local Electron front end from an HTTP server on a system-chosen
 * port, and takes log lines and crash reports posted back. A GET maps the URL path to a
 * ContentManager file and falls back to /laguna/index.html for any path not found, while /isalive
 * reports health. A POST to /log logs the JSON message field, and any other POST with a body is
 * parsed as crash data and queued for BugReportingHelper. Initialize must run before Port is read,
 * because the server is only created there.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;

using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Html.Providers.Services;
using Dratavo.Radium.BugReporting;

using Newtonsoft.Json.Linq;
using Dratavo.Logging;

using WebSocketSharp;
using WebSocketSharp.Net;
using WebSocketSharp.Server;

namespace Dratavo.Radium.Html.Providers
{
	public class HttpProvider : BaseSingleton<HttpProvider>, IHtmlProvider
	{
		#region Fields

		private HttpServer _httpServer;
		#endregion

		#region Constructor

		public HttpProvider()
		{

		}
		#endregion
		#region IHtmlProvider implementation

		public int Port { get { return _httpServer.Port; } }

		public void Initialize()
		{
			// Port 0 lets the system pick a free port; the real one is read through Port after
			// Start.
			_httpServer = new HttpServer(0);

			_httpServer.Log.Level = WebSocketSharp.LogLevel.Trace;
			_httpServer.WaitTime = TimeSpan.FromSeconds(2);
			_httpServer.OnGet += OnGet;
			_httpServer.OnPost += OnPost;
			_httpServer.Start();
		}
		#endregion

		public static object[] GetQueryStringValues(string data)
		{
			return data.ParseQueryString().ToDictionary().Values.Cast<object>().ToArray();
		}

		private void OnGet(object sender, HttpRequestEventArgs e)
		{
			try
			{
				HttpListenerRequest request = e.Request;
				HttpListenerResponse response = e.Response;

				string path = request.RawUrl.Split( '?' )[0];
				// The query string is dropped and the path is unescaped and lowercased, so every
				// path check below ignores case; for example /Laguna/Index%2Ehtml?x=1 becomes
				// /laguna/index.html.
				path = Uri.UnescapeDataString( path ).ToLowerInvariant();

				string pathTrimmedLower = path.ToLower().Trim();

				// These two paths get a bare 404 and an error log instead of the index fallback.
				if (pathTrimmedLower == "/null" || pathTrimmedLower == "/undefined")
				{
					Logger.Error("Tried to get " + path);
					response.StatusCode = 404;
					return;
				}

				if (pathTrimmedLower == "/isalive")
				{
					SendIsAlive(response);
					return;
				}

				if (path == "/")
				{
					path = "/laguna/index.html";
				}


				Logger.Debug("Trying to get " + path);
				var file = ContentManager.Instance.GetFile(path);
				// A missing file falls back to the index page; if that is missing too, the handler
				// returns without writing content.
				if (file == null)
				{
					
					path = "/laguna/index.html";
					file = ContentManager.Instance.GetFile(path);
					if (file == null)
					{
						Logger.Info("Unable to find file in bundle: " + path);
						return;
					}

				}

				var contentType = MimeTypeHelper.GetType(path);
				if (contentType == null)
				{
					Logger.Error(string.Format("Unable to find MimeType for resource '{0}'", path));
					contentType = "application/octet-stream";
				}

				// The index page, which every fallback also serves, goes out with no-cache headers
				// for HTTP/1.1, HTTP/1.0 and expiry.
				if (path == "/laguna/index.html")
				{
					response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
					response.Headers["Pragma"] = "no-cache";
					response.Headers["Expires"] = "0";
				}

				response.ContentType = contentType;
				response.WriteContent(file);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error trying to return file content to Laguna");
			}
		}

		private static void SendIsAlive(HttpListenerResponse response)
		{
			response.ContentType = "text/plain";
				
			// Reports false once FiveMinDisconnects reaches 3, otherwise true; for example 2 gives
			// true and 3 gives false.
			var dead = DesktopService.FiveMinDisconnects >= 3;

			response.WriteContent(Encoding.UTF8.GetBytes(dead ? "false" : "true"));
		}

		private void OnPost(object sender, HttpRequestEventArgs e)
		{
			try
			{
				// A POST without a body is ignored and gets no content.
				if (!e.Request.HasEntityBody)
				{
					return;
				}
				using (var body = e.Request.InputStream)
				{
					using (var reader = new StreamReader(body, e.Request.ContentEncoding))
					{
						var data = reader.ReadToEnd();
						if (e.Request.Url.AbsolutePath.ToLowerInvariant() == "/log")
						{
							
							try{
								JObject json = JObject.Parse(data);

								// A body that is not valid JSON or has no message field throws
								// here, and that error is only logged.
								Logger.Info(json["message"].ToString());

							}
							catch(Exception ex)
							{
								Logger.Error(ex);
							}

							return;
						}

						// assume it's post data for a crashed report from electron
						string processTypeRegex = @"name=""process_type""\s*(.*)";
                        string dumpNameRegex = @"name=""upload_file_minidump"";\sfilename=""(.*)""";

                        Match typeMatch = Regex.Match(data, processTypeRegex);
                        Match fileNameMatch = Regex.Match(data, dumpNameRegex);

						string processType = string.Empty;
                        string fileName = string.Empty;

						// When either pattern finds nothing, the matching value stays an empty
						// string.
						if(typeMatch.Groups.Count>1)
						{
							processType = typeMatch.Groups[1].Value;
						}

						if( fileNameMatch.Groups.Count>1)
						{
							fileName = fileNameMatch.Groups[1].Value;

						}

						byte[] dumpData = null;
						try{
						    // The dump is read only when the captured name ends in .dmp in any
						    // case; otherwise File stays null but the entry is still queued.
						    if (string.Equals(Path.GetExtension(fileName), ".dmp", StringComparison.OrdinalIgnoreCase))
						    {
						        dumpData = System.IO.File.ReadAllBytes(fileName);
						    }
						}
						catch(Exception wtf)
						{
							Logger.Error(wtf);
						}

						// Each non-log POST with a body queues one crash entry, even when neither
						// field was found.
						BugReportingHelper.ElectronDumpExceptions.Enqueue(new ElectronCrashInfo(){ 
							FileName = fileName, 
							Exception = new ElectronCrashException(processType), 
							File = dumpData 
						});
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private static readonly LogCategory Logger = new LogCategory("Electron");
	}
}
