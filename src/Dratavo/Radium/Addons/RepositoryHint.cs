/*
 * Works out which game and addon a version-control working copy belongs to by reading the
 * repository's own metadata files. GetRepositoryHint chooses, from the folder's exact name, which
 * metadata files to look for and which compiled URL pattern applies. getRepositoryHint reads the
 * first file found and takes the game and addon slugs from the first match, lowercased.
 * RepositoryHint carries the result, and its AddonID is not set by this helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Dratavo.Radium.Addons {
	public class RepositoryHint {
		public string GameSlug {
			get;
			set;
		}

		public string AddonSlug {
			get;
			set;
		}

		public int AddonID {
			get;
			set;
		}

		public RepositoryHint() {
		}
	}

	public class RepositoryFileEntry {
		public string FileName {
			get;
			set;
		}

		public RepositoryFileType Type {
			get;
			set;
		}

		public RepositoryFileEntry(string fileName, RepositoryFileType type = RepositoryFileType.Text) {
			this.FileName = fileName;
			this.Type = type;
		}
	}

	public static class RepositoryHelper {
		private static Regex sUrlRegex_SVN;

		private static Regex sUrlRegex_GIT;

		private static Regex sUrlRegex_HG;

		/// <summary>
		/// Each pattern requires a mainline segment right after two captured path segments,
		/// gameSlug then addonSlug. The Git and Mercurial patterns anchor with $, and Multiline
		/// makes that match at any line end within a whole file. The SVN pattern has no end anchor.
		/// </summary>
		static RepositoryHelper() {
			sUrlRegex_SVN = new Regex("(svn|svn\\+ssh)://.*?\\.(landezo|wowace)\\.(com|net)/(?<gameSlug>.*?)/(?<addonSlug>.*?)/mainline", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
			sUrlRegex_GIT = new Regex("(git://|git@).*?\\.(landezo|wowace)\\.(com|net)(/|:)(?<gameSlug>.*?)/(?<addonSlug>.*?)/mainline\\.git$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
			sUrlRegex_HG = new Regex("(ssh|http)://.*?hg\\.(landezo|wowace)\\.(com|net)(/|:)(?<gameSlug>.*?)/(?<addonSlug>.*?)/mainline$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
		}

		/// <summary>
		/// The name check is case-sensitive, so ".GIT" or any other name returns null without
		/// reading the disk.
		/// </summary>
		public static RepositoryHint GetRepositoryHint(DirectoryInfo folder) {
			string name = folder.Name;
			if (name == ".svn") {
				// entries is searched before wc.db, so it is the file read when both exist, and
				// the binary wc.db is read as text otherwise.
				RepositoryFileEntry[] repositoryFiles = new RepositoryFileEntry[] { new RepositoryFileEntry("entries", RepositoryFileType.Text), new RepositoryFileEntry("wc.db", RepositoryFileType.Binary) };
				return RepositoryHelper.getRepositoryHint(folder, RepositoryHelper.sUrlRegex_SVN, repositoryFiles);
			} else if (name == ".git") {
				RepositoryFileEntry[] repositoryFiles = new RepositoryFileEntry[] { new RepositoryFileEntry("config", RepositoryFileType.Text) };
				return RepositoryHelper.getRepositoryHint(folder, RepositoryHelper.sUrlRegex_GIT, repositoryFiles);
			} else if (name == ".hg") {
				RepositoryFileEntry[] repositoryFiles = new RepositoryFileEntry[] { new RepositoryFileEntry("hgrc", RepositoryFileType.Text) };
				return RepositoryHelper.getRepositoryHint(folder, RepositoryHelper.sUrlRegex_HG, repositoryFiles);
			}
			return null;
		}

		/// <summary>
		/// Gathers matching files for each name in the given order but reads only the first one. If
		/// that file does not match, later files are not tried. Errors from DirectoryInfo or
		/// StreamReader propagate to the caller.
		/// </summary>
		public static RepositoryHint getRepositoryHint(DirectoryInfo folder, Regex parser, params RepositoryFileEntry[] repositoryFiles) {
			List<FileInfo> files = new List<FileInfo>();

			#region Find Config File That may house the repository URL
			foreach (RepositoryFileEntry repositoryEntry in repositoryFiles) {
				files.AddRange(folder.GetFiles(repositoryEntry.FileName, SearchOption.TopDirectoryOnly));
			}

			if (files.Count == 0) {
				return null;
			}
			#endregion

			#region Match in config file
			FileInfo file = files[0];
			string text = null;
			using (var reader = new StreamReader(file.FullName)) {
				text = reader.ReadToEnd();
			}
			// Lazy groups take the shortest slugs that fit. For example, /wow/MyAddon/mainline
			// yields wow and myaddon, while /a/b/c/mainline yields a and b/c.
			Match m = parser.Match(text);
			if (!m.Success) {
				return null;
			}
			#endregion
			return new RepositoryHint() {
				AddonSlug = m.Groups["addonSlug"].Value.ToLowerInvariant(),
				GameSlug = m.Groups["gameSlug"].Value.ToLowerInvariant()
			};
		}
	}
}
