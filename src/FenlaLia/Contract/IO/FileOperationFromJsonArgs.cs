/*
 * Describes the argument and result shapes for file, zip, download, upload and process operations
 * that reach this code as JSON. Most argument classes carry a static FromJson that accepts either
 * an already parsed JObject, converted with ToObject, or a raw JSON string passed to
 * JsonConvert.DeserializeObject. Those that wrap the call rethrow any failure as a plain Exception
 * whose InnerException holds the real cause. GetZipEntriesArgs and ReadZipEntryArgs skip the wrap
 * and let parser errors through unchanged. ZipEntryModel is read only inside CreateZipArgs, while
 * HttpResponseModel and RunProcessResult carry data back out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.IO
{
	public class CopyFileArgs
	{
		public string Source { get; set; }
		public string Destination { get; set; }
		public bool Overwrite { get; set; }

		/// <summary>
		/// An argument that is neither a JObject nor a string fails the (string) cast with an
		/// InvalidCastException, which the catch below also wraps. Keys absent from the JSON leave
		/// properties at their defaults, so Overwrite stays false.
		/// </summary>
		public static CopyFileArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<CopyFileArgs>();
				} else {
					return JsonConvert.DeserializeObject<CopyFileArgs>((string)json);
				}
			} catch(Exception err) {
				// Several classes in this file use this same message, so the InnerException, not
				// the message, tells which field or value broke parsing.
				throw new Exception("Unable to parse settings", err);
			}
		}
	}

	/// <summary>
	/// Has no FromJson of its own; instances are built when CreateZipArgs deserializes its entries
	/// list.
	/// </summary>
	public class ZipEntryModel
	{
		public string Name { get; set; }
		public string SourcePath { get; set; }
		public bool IsDirectory { get; set; }
		public string ArchivePath { get; set; }
	}

	public class CreateZipArgs
	{
		/// <summary>
		/// Fixes the JSON key to zipFilePath, which is also the key written when this object is
		/// serialized.
		/// </summary>
		[JsonProperty("zipFilePath")]
		public string ZipFilePath { get; set; }

		[JsonProperty("entries")]
		public List<ZipEntryModel> Entries { get; set; }

		public static CreateZipArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<CreateZipArgs>();
				} else {
					return JsonConvert.DeserializeObject<CreateZipArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse CreateZipArgs", err);
			}
		}
	}

	public class DownloadFileArgs
	{
		public string Url { get; set; }
        public string Destination { get; set; }
        public string OperationId { get; set; }

		public Dictionary<string, string> Headers { get; set; }

		public static DownloadFileArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<DownloadFileArgs>();
				} else {
					return JsonConvert.DeserializeObject<DownloadFileArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse DownloadFileArgs", err);
			}
		}
	}

	public class ExtractFileArgs
	{
		public string FilePath { get; set; }
		public string Destination { get; set; }
		/// <summary>
		/// Stays null, not an empty array, when the JSON omits this key.
		/// </summary>
		public string[] ExcludePatterns { get; set; }
		public bool ReturnFilesPaths { get; set; }
		public string OperationId { get; set; }

		public static ExtractFileArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<ExtractFileArgs>();
				} else {
					return JsonConvert.DeserializeObject<ExtractFileArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse extract file settings", err);
			}
		}
	}

	public class GetProcessesByNameArgs
	{
		public string Name { get; set; }
		public string ProcessPathSubstring { get; set; }

		public static GetProcessesByNameArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<GetProcessesByNameArgs>();
				} else {
					return JsonConvert.DeserializeObject<GetProcessesByNameArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse settings", err);
			}
		}
	}

	public class GetProcessesCommandLineByNameArgs
	{
		public string Name { get; set; }
		/// <summary>
		/// The initializer runs before Newtonsoft fills the object, so JSON without a strict key
		/// yields true, while an explicit false overrides it.
		/// </summary>
		public bool Strict { get; set; } = true;

		public static GetProcessesCommandLineByNameArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<GetProcessesCommandLineByNameArgs>();
				} else {
					return JsonConvert.DeserializeObject<GetProcessesCommandLineByNameArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse settings", err);
			}
		}
	}

	public class GetZipEntriesArgs
    {
		[JsonProperty("filePath")]
		public string FilePath { get; set; }

		public static GetZipEntriesArgs FromJson(object json) {
			// Unlike most parsers here, there is no try/catch, so bad JSON or non-string input
			// reaches the caller as the raw JsonException or InvalidCastException.
			return (json is JObject obj) ? obj.ToObject<GetZipEntriesArgs>() : JsonConvert.DeserializeObject<GetZipEntriesArgs>((string)json);
		}
    }

	public class HttpResponseModel
	{
		/// <summary>
		/// When reading, a JSON null for this int is skipped and leaves 0 instead of failing to
		/// convert. An int is never null, so it is always written.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int StatusCode { get; set; }

		/// <summary>
		/// A null Content is left out of serialized output rather than written as null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public object Content { get; set; }
	}

	public class PutFileArgs
	{
		public string Url { get; set; }
		public string FilePath { get; set; }
		/// <summary>
		/// A plain int, so a missing timeoutMs reads as 0. By contrast, RunProcessArgs.Timeout is
		/// nullable and stays null when absent.
		/// </summary>
		public int TimeoutMs { get; set; }

		public static PutFileArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<PutFileArgs>();
				} else {
					return JsonConvert.DeserializeObject<PutFileArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse PutFileArgs", err);
			}
		}
	}

	public class ReadZipEntryArgs
    {
		[JsonProperty("filePath")]
        public string FilePath { get; set; }

		[JsonProperty("entryPath")]
		public string EntryPath { get; set; }

		public static ReadZipEntryArgs FromJson(object json) {
			return (json is JObject obj) ? obj.ToObject<ReadZipEntryArgs>() : JsonConvert.DeserializeObject<ReadZipEntryArgs>((string)json);
		}
    }

	public class RunProcessArgs
	{
		public string FilePath { get; set; }
		public string[] Arguments { get; set; }
		public string WorkingDirectory { get; set; }
		public bool CreateNoWindow { get; set; }
		public bool WaitForExit { get; set; }
		public int? Timeout { get; set; }
        public bool UseShell { get; set; }
		public bool ReadStdout { get; set; }
		public bool ReadStderr { get; set; }
		public bool MonitorProcess { get; set; }
		public string OutputLogsFilePath { get; set; }
		public Dictionary<string, string> EnvironmentVariables { get; set; }

		public static RunProcessArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<RunProcessArgs>();
				} else {
					return JsonConvert.DeserializeObject<RunProcessArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse settings", err);
			}
		}
	}

	public class RunProcessResult
	{
		/// <summary>
		/// These get-only properties are set once by the constructor below and cannot change
		/// afterwards.
		/// </summary>
		public int ProcessId { get; }
		public string Stdout { get; }
		public string Stderr { get;}

		public RunProcessResult(int processId, string stdout, string stderr) {
			ProcessId = processId;
			Stdout = stdout;
			Stderr = stderr;
		}
	}

	public class UploadFileArgs
	{
		public string Url { get; set; }
		public string FilePath { get; set; }
		public string OperationId { get; set; }
		/// <summary>
		/// Typed as object, so after ToObject it holds whatever token shape was sent, such as a
		/// JObject, rather than a fixed string map like DownloadFileArgs.Headers.
		/// </summary>
		public object CustomHeaders { get; set; }

		public static UploadFileArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<UploadFileArgs>();
				} else {
					return JsonConvert.DeserializeObject<UploadFileArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse UploadFileArgs", err);
			}
		}
	}

	public class WriteFileBytesArgs
    {
		public string FilePath { get; set; }
		public string Base64 { get; set; }

		public static WriteFileBytesArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<WriteFileBytesArgs>();
				} else {
					return JsonConvert.DeserializeObject<WriteFileBytesArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse settings", err);
			}
		}
    }

	public class ZipFolderArgs
	{
		[JsonProperty("sourceFolderPath")]
		public string SourceFolderPath { get; set; }

		[JsonProperty("destZipPath")]
		public string DestZipPath { get; set; }

		[JsonProperty("operationId")]
		public string OperationId { get; set; }

		public static ZipFolderArgs FromJson(object json) {
			try {
				if(json is JObject obj) {
					return obj.ToObject<ZipFolderArgs>();
				} else {
					return JsonConvert.DeserializeObject<ZipFolderArgs>((string)json);
				}
			} catch(Exception err) {
				throw new Exception("Unable to parse ZipFolderArgs", err);
			}
		}
	}
}
