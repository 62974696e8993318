/*
 * Carries one addon's scan outcome: its fingerprints, its status, and the folder metadata later
 * used to judge staleness. Json.NET serializes only the private fields marked JsonProperty, under
 * camelCase names. FoldernameFull and HasMatch are therefore not persisted and come back at their
 * defaults after a reload. The FileSystemInfo constructor stamps Timestamp with the current time,
 * which expiry checks compare against.
 */
using Dratavo.Radium.Addons.Enumerations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Addons.PackageFormats
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ScanResult
	{
		[JsonProperty("folderName")]
		private string _folderName;

		[JsonProperty("fingerprint")]
		private Int64 _fingerprint;

		[JsonProperty("fileDateHash")]
		private Int64 _fileDateHash;

		[JsonProperty("sectionID")]
		private int _sectionID;

		[JsonProperty("sectionPath")]
		private string _sectionPath;

		[JsonProperty("individualFingerprints")]
		private List<Int64> _individualFingerprints;

		[JsonProperty("status")]
		private ScanResultStatus _status;

		[JsonProperty("timestamp")]
		private DateTime _timestamp;

		[JsonProperty("lastWriteTimeUtc")]
		private DateTime _lastWriteTimeUtc;

		[JsonProperty("queryTimestamp")]
		private DateTime _queryTimestamp;

		[JsonProperty("fileCount")]
		private int _fileCount;

		[JsonProperty("fileSize")]
		private long _fileSize;

		public long FileSize
		{
			get { return _fileSize; }
			set { _fileSize = value; }
		}

		public int FileCount
		{
			get
			{
				return this._fileCount;
			}
			set
			{
				this._fileCount = value;
			}
		}

		public string Foldername
		{
			get { return _folderName; }
			set { _folderName = value; }
		}

		public string FoldernameFull { get; set; }

		public bool HasMatch { get; set; }

		public Int64 Fingerprint
		{
			get { return _fingerprint; }
			set { _fingerprint = value; }
		}

		public int SectionID
		{
			get { return _sectionID; }
			set { _sectionID = value; }
		}

		public string SectionPath
		{
			get { return _sectionPath; }
			set { _sectionPath = value; }
		}
		
		public Int64 FileDateHash
		{
			get { return _fileDateHash; }
			set { _fileDateHash = value; }
		}

		public List<Int64> IndividualFingerprints
		{
			get { return _individualFingerprints; }
			set { _individualFingerprints = value; }
		}

		public ScanResultStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}

		public DateTime Timestamp
		{
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public DateTime LastWriteTimeUtc
		{
			get { return _lastWriteTimeUtc; }
			set { _lastWriteTimeUtc = value; }
		}

		public DateTime QueryTimestamp
		{
			get { return _queryTimestamp; }
			set { _queryTimestamp = value; }
		}

		/// <summary>
		/// Resolves Foldername under parentFolder and delegates to the DirectoryInfo extension of
		/// the same name.
		/// </summary>
		public bool ContainsRepoFolder(DirectoryInfo parentFolder)
		{
			var realFolder = new DirectoryInfo(Path.Combine(parentFolder.FullName, Foldername));
			return realFolder.ContainsRepoFolder();
		}

		/// <summary>
		/// Reading this property has a side effect. Once at least one day has passed since
		/// QueryTimestamp, it returns true and resets QueryTimestamp to now, so an immediate second
		/// read returns false. A new result starts at DateTime.MinValue, so its first read is true.
		/// </summary>
		public bool IsQueryExpired
		{
			get
			{
				bool result = (DateTime.UtcNow.Subtract(this.QueryTimestamp).TotalDays >= 1f);
				if (result)
				{
					this.QueryTimestamp = DateTime.UtcNow;
				}
				return result;
			}
		}

		public ScanResult()
		{
		}

		/// <summary>
		/// LastWriteTimeUtc is copied from the folder here, and Folder's ScanIsExpired requires it
		/// to still match the folder later.
		/// </summary>
		public ScanResult(FileSystemInfo folder)
		{
			Foldername = folder.Name;
			FoldernameFull = folder.FullName;
			LastWriteTimeUtc = folder.LastWriteTimeUtc;
			Timestamp = DateTime.UtcNow;
			QueryTimestamp = DateTime.MinValue;
			HasMatch = false;
		}
	}
}
