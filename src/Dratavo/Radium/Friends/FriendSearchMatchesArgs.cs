namespace Dratavo.Radium.Friends
{
    using System.Collections.Generic;
    
    /// <summary>
    /// The friend search matches args.
    /// </summary>
    public class FriendSearchMatchesArgs : System.EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets or sets the matches.
        /// </summary>
        public List<BaseFriendSearchModel> Matches { get; set; }

        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        public string Query { get; set; }
        #endregion
    }
}
