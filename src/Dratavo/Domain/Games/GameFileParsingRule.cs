using System.Text.RegularExpressions;

namespace Dratavo.Domain.Games
{
    /// <summary>
    /// Rule for finding the files that a game file includes, for files of one extension.
    /// </summary>
    public class GameFileParsingRule
    {
        private Regex _commentStripRegex;
        private Regex _inclusionRegex;

        /// <summary>
        /// Gets the id of the rule.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets the game id that this rule is used with.
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Gets the lowercased file extension, with its leading dot, that the rule applies to.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// Gets the pattern of the comments to remove before matching includes.
        /// </summary>
        public string CommentStripPattern { get; set; }

        /// <summary>
        /// Gets the pattern whose first group captures an included path.
        /// </summary>
        public string InclusionPattern { get; set; }

        /// <summary>
        /// Gets the comment pattern as a regex, or null when there is none.
        /// </summary>
        public Regex CommentStripRegex => string.IsNullOrEmpty(CommentStripPattern)
            ? null
            : _commentStripRegex ?? (_commentStripRegex = new Regex(CommentStripPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline));

        /// <summary>
        /// Gets the inclusion pattern as a regex, or null when there is none.
        /// </summary>
        public Regex InclusionRegex => string.IsNullOrEmpty(InclusionPattern)
            ? null
            : _inclusionRegex ?? (_inclusionRegex = new Regex(InclusionPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline));
    }
}
