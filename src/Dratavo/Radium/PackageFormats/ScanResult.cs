/*
 * Holds one folder's scan outcome: its name, fingerprints, status and the change signature used to
 * decide when to rescan. Only the private fields marked with JsonProperty are serialized, under
 * the names given; the public properties simply wrap them. Foldername is the only property that
 * raises a change notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Enumerations;
using Newtonsoft.Json;

namespace Dratavo.Radium.PackageFormats
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ScanResult : BaseClass
	{
		[JsonProperty("folderName")]
		private string _mFoldername;
		[JsonProperty("fingerprint")]
		private Int64 _mFingerprint;
		[JsonProperty("fileDateHash")]
		private Int64 _mFileDateHash;
		[JsonProperty("sectionID")]
		private int _mSectionID;
		[JsonProperty("individualFingerprints")]
		private List<Int64> _mIndividualFingerprints;
		[JsonProperty("status")]
		private EScanResultStatus _mStatus;
		[JsonProperty("timestamp")]
		private DateTime _mTimestamp;
		[JsonProperty("lastWriteTimeUtc")]
		private DateTime _mLastWriteTimeUtc;
		[JsonProperty("queryTimestamp")]
		private DateTime _mQueryTimestamp;
		[JsonProperty("fileCount")]
		private int _mFileCount;
		[JsonProperty("fileSize")]
		private Int64 _mFileSize;

		public Int64 FileSize
		{
			get { return _mFileSize; }
			set { _mFileSize = value; }
		}

		public int FileCount
		{
			get { return _mFileCount; }
			set { _mFileCount = value; }
		}

		public string Foldername
		{
			get { return _mFoldername; }
			set
			{
				_mFoldername = value;
				OnPropertyChanged("Foldername");
			}
		}

		public Int64 Fingerprint
		{
			get { return _mFingerprint; }
			set { _mFingerprint = value; }
		}

		public int SectionID
		{
			get { return _mSectionID; }
			set { _mSectionID = value; }
		}

		public Int64 FileDateHash
		{
			get { return _mFileDateHash; }
			set { _mFileDateHash = value; }
		}

		public List<Int64> IndividualFingerprints
		{
			get { return _mIndividualFingerprints; }
			set { _mIndividualFingerprints = value; }
		}

		public EScanResultStatus Status
		{
			get { return _mStatus; }
			set { _mStatus = value; }
		}

		public DateTime Timestamp
		{
			get { return _mTimestamp; }
			set { _mTimestamp = value; }
		}

		public DateTime LastWriteTimeUtc
		{
			get { return _mLastWriteTimeUtc; }
			set { _mLastWriteTimeUtc = value; }
		}

		public DateTime QueryTimestamp
		{
			get { return _mQueryTimestamp; }
			set { _mQueryTimestamp = value; }
		}

		/// <summary>
		/// Both repo helpers resolve Foldername against the given parent folder, then call
		/// DirectoryInfo extension methods.
		/// </summary>
		public bool ContainsRepoFolder(DirectoryInfo parentFolder)
		{
			return new DirectoryInfo(Path.Combine(parentFolder.FullName, Foldername)).ContainsRepoFolder();
		}
		public DirectoryInfo GetRepoFolder(DirectoryInfo parentFolder)
		{
			return new DirectoryInfo(Path.Combine(parentFolder.FullName, Foldername)).GetRepoFolder();
		}
		
		public bool IsQueryExpired
		{
			get
			{
				// Reading this property has a side effect: once a day or more has passed, it
				// resets QueryTimestamp to now, so it returns true at most once per 24 hours.
				bool result = DateTime.UtcNow.Subtract(QueryTimestamp).TotalDays >= 1;	// 24 hour expiry
				if(result)
				{
					QueryTimestamp = DateTime.UtcNow;
				}
				return result;
			}
		}

		/// <summary>
		/// ScanFolder uses this constructor when no folder is given; the timestamps stay at
		/// DateTime.MinValue.
		/// </summary>
		public ScanResult() { }

		/// <summary>
		/// Populates the initial file metadata. Generally, scanning occurs instead.
		/// </summary>
		public ScanResult(FileSystemInfo folder)
		{
			Foldername = folder.Name;
			// The folder's write time is stored so that cachedDataIsInvalid can detect any later
			// change to it, even one older than Timestamp.
			LastWriteTimeUtc = folder.LastWriteTimeUtc;
			Timestamp = DateTime.UtcNow;
			// MinValue makes the first IsQueryExpired read return true, because now minus MinValue
			// is far more than one day.
			QueryTimestamp = DateTime.MinValue;
		}
	}
}
