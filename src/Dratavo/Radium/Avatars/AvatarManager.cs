/*
 * Keeps the avatar lists the application offers, which are user groups, group avatars and a
 * per-identity group built from name/URL pairs, and tracks which avatar is selected and what a
 * search matched. Identity avatars go into one shared group object, which is put into Avatars at
 * most once, when a dictionary of pairs is added. When the service proxy disconnects, the identity
 * entries are cleared; when it connects, ShouldLoad is set. GetAlternateAvatar picks a URL to show
 * by trying the preferred URL, then the profile avatar, then a random avatar. ValidateUrl, Save
 * and the search rebuild or filter the stored data without changing it.
 */
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Localization;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Avatars
{
    [MirroredSingleton]
    public class AvatarManager : BaseSingleton<AvatarManager>
    {
        /// <summary>
        /// One group object that holds every identity avatar; AddAvatarGroupDictionary puts this
        /// same instance into Avatars.
        /// </summary>
        AvatarGroup _identityAvatars = new AvatarGroup();

        ObservableCollection<AvatarGroup> _avatars = new ObservableCollection<AvatarGroup>();
        ObservableCollection<AvatarGroup> _groupAvatars = new ObservableCollection<AvatarGroup>();
        List<AvatarGroup> _searchResults = new List<AvatarGroup>();
        string _profileAvatarUrl;
        /// <summary>
        /// Shared by every random pick in GetRandomAvatar.
        /// </summary>
        private readonly Random _random = new Random();

        public event EventHandler AvatarsUpdated;

        public event EventHandler<ProfileAvatarUpdatedEventArgs> ProfileAvatarUpdated;

        #region Identity Avatars

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddIdentityAvatar( string name, string url, bool isGravatar = false )
        {
            bool isValidUrl = HttpHelper.IsValidUrl( url );
            // A URL containing the fixed site avatar path is never taken as an identity avatar.
            bool invalidIdentityUrl = url.Contains( "www.dratavo.com/avatars" );
            // Names are unique without regard to case, so a second add with the same name is
            // ignored. A Gravatar entry is kept even when its URL fails validation.
            if ( IdentityAvatarExists( name ) || (!isValidUrl && !isGravatar) || invalidIdentityUrl )
            {
                return;
            }

            // The group name is set again on every successful add.
            _identityAvatars.Name = L.Avatars_MyAvatars;
            _identityAvatars.Avatars.Add( 
                new IdentityAvatar()
                {
                    Name = name,
                    Url = isValidUrl ? url : null,
                    Order = 0,
                    IsGravatar = isGravatar
                } );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool IdentityAvatarExists( string name )
        {
            return (_identityAvatars.Avatars.Exists( a => a.Name.ToLowerInvariant() == name.ToLowerInvariant() ));
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void UpdateIdentityAvatar( string name, string url )
        {
            // SingleOrDefault would throw on two matches; AddIdentityAvatar rejects duplicate
            // names, so there is at most one.
            var avatar = (_identityAvatars.Avatars.Where( a =>
                a.Name.ToLowerInvariant() == name.ToLowerInvariant() ).SingleOrDefault() );
            bool isValidUrl = HttpHelper.IsValidUrl( url );

            // An unknown name or an invalid URL leaves the avatar unchanged.
            if ( avatar == null || !isValidUrl )
            {
                return;
            }

            avatar.Url = url;
        }

        public string GravatarDefault
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return "http://www.gravatar.com/avatar/?s=120&d=identicon";
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void AddGravatar( string hash )
        {
            var url = string.Format( "http://www.gravatar.com/avatar/{0}?s=120", hash );
            if ( (hash != null) )
            {
                this.AddIdentityAvatar( L.Avatars_Gravatar, url, true );
            }
        }

        #endregion

        #region Avatar Groups
        [MirroredProperty]
        public ObservableCollection<AvatarGroup> Avatars
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return _avatars; }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set { SetField( ref _avatars, value, "Avatars" ); }
        }

        [MirroredProperty]
        public ObservableCollection<AvatarGroup> GroupAvatars
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return _groupAvatars; }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set { SetField( ref _groupAvatars, value, "GroupAvatars" ); }
        }

        [MirroredProperty]
        public List<AvatarGroup> SearchResults
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return _searchResults; }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set { SetField( ref _searchResults, value, "SearchResults" ); }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        [MirroredMethod]
        public void Select( string fullUrl, AvatarType type )
        {
            var collection = GetAvatars( type );
            var avatars = collection.SelectMany( g => g.Avatars, (g, a) => a );
            // Clears any earlier selection in every group of the chosen type, so at most one
            // avatar stays selected.
            foreach ( Avatar avatar in avatars.Where( a => a.IsSelected == true ) )
            {
                avatar.IsSelected = false;
            }

            if ( fullUrl != null )
            {
                Uri uri = new Uri( fullUrl );
                var selected = avatars.FirstOrDefault( a =>
                    a.FullUrl != null 
                    && new Uri( a.FullUrl ).GetLeftPart( UriPartial.Path ) == uri.GetLeftPart( UriPartial.Path ) );

                if ( selected != null )
                {
                    selected.IsSelected = true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObservableCollection<AvatarGroup> GetAvatars(AvatarType type)
        {
            // Any type other than User or Group gives null.
            switch ( type )
            {
                case AvatarType.User:
                    return Avatars;

                case AvatarType.Group:
                    return _groupAvatars;
            }

            return null;
        }

        #endregion

        #region GameIDs

        [MethodImpl( MethodImplOptions.NoInlining )]
        private IEnumerable<Avatar> GetAvailableAvatar()
        {
            // Flattens every user avatar group into one sequence. GetRandomPool falls back to this
            // when no avatar matches the game IDs.
            var groupAvatars = Avatars.SelectMany( g => g.Avatars );
            return groupAvatars;
        }

        public IEnumerable<int> AllAvatarGameIDs
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return this.Avatars.Select( g => g.GameID ).SelectValues();
            }
        }

        #endregion

        #region  Private Methods
        [MirroredProperty]
        public string ProfileAvatarUrl
        {
            [ MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _profileAvatarUrl;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                // The event fires only when SetField returns true, so assigning the same URL again
                // raises nothing.
                if ( SetField( ref _profileAvatarUrl, value, "ProfileAvatarUrl" ) )
                {
                    RaiseProfileAvatarUpdated( value );
                }
            }
        }

        /// <summary>
        /// Clears the cached Profile Avatar Url.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearCachedProfileAvatarUrl()
        {
            ProfileAvatarUrl = null;
        }
        #endregion
        #region Singleton Init

        [MethodImpl( MethodImplOptions.NoInlining )]
        public AvatarManager()
        {
            // Starts with an empty list through the setter, then subscribes to the proxy so
            // connect and disconnect update this object.
            this.Avatars = new ObservableCollection<AvatarGroup>();
            ServiceProxy.Instance.ServiceDisconnected += HandleProxyDisconnected;
            ServiceProxy.Instance.ServiceConnected += HandleServiceConnected;
        }

        private bool _shouldLoad;
        /// <summary>
        /// Observable set to true once the service proxy has connected.
        /// </summary>
        [MirroredProperty]
        public bool ShouldLoad
        {
            [ MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _shouldLoad;
            }

            [ MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetField( ref _shouldLoad, value, "ShouldLoad" );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleServiceConnected(object sender, EventArgs e)
        {
            try
            {
                // Errors while setting the flag are logged and not passed back to the proxy's
                // event.
                ShouldLoad = true;
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void HandleProxyDisconnected( object sender, CEventArgs<bool, string> e )
        {
            try
            {
                // Only the identity entries are dropped. The shared group object stays in Avatars,
                // now empty.
                _identityAvatars.Avatars.Clear();
            }
            catch ( Exception ex )
            {
                Logger.Error( ex );
            }

        }

        #endregion
        #region Random Properties

        [MethodImpl( MethodImplOptions.NoInlining )]
        private Avatar GetRandomAvatar( int[] gameIDs = null )
        {
            // A null result is possible; GetAlternateAvatar checks for it before reading FullUrl.
            var avatars = GetRandomPool( gameIDs );
            return avatars.RandomOrDefault( _random );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private IEnumerable<Avatar> GetRandomPool( int[] gameIDs = null )
        {
            // Materialized so that Any() does not run the query a second time before it is
            // returned.
            var idAvatars = GetAvatarWithGameIDs( gameIDs ).ToArray();
            if ( idAvatars.Any() )
            {
                return idAvatars;
            }
            else
            {
                return GetAvailableAvatar();
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private IEnumerable<Avatar> GetAvatarWithGameIDs( int[] gameIDs )
        {
            // With no game IDs the result is empty, so GetRandomPool falls back to all user
            // avatars.
            if ( gameIDs == null || !gameIDs.Any() )
            {
                return new Avatar[] { };
            }

            // Keeps the groups whose GameID is related to gameIDs through the Intersect extension
            // and flattens their avatars.
            return this.Avatars.Intersect( g => g.GameID, gameIDs ).SelectMany( g => g.Avatars ).ToArray();
        }
        #endregion

        /// <summary>
        /// Removes any invalid aspects of a URL
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ValidateUrl(string avatarUrl)
        {
            try
            {
                if (avatarUrl == null)
                {
                    return null;
                }

                // A malformed URL throws here; the catch logs it and the method returns null.
                Uri originalUri = new Uri(avatarUrl);
                var host = originalUri.Host.ToLowerInvariant();

                // The host is compared in lowercase, so a host written with capitals still matches
                // a lowercase whitelist entry.
                if (ServiceConstants.AvatarWhitelist.All(s => s != host))
                {
                    return null;
                }
                else
                {
                    var newUriBuilder = new UriBuilder(originalUri);

                    // A non-default port is set again on the builder so that the rebuilt URL keeps
                    // it.
                    if (!originalUri.IsDefaultPort)
                    {
                        newUriBuilder.Port = originalUri.Port;
                    }
                    // The returned URL carries the lowercased host.
                    newUriBuilder.Host = host;

                    return newUriBuilder.ToString();
                }
            }

            catch (Exception e)
            {
                Logger.Error(e);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAlternateAvatar(string preferredAvatarUrl, params int[] gameIDs)
        {
            try
            {
                // Only the first game ID is checked. For gameIDs {42}, a preferred URL that begins
                // with the avatar host plus "/avatars/42/", in any letter case, is returned
                // unchanged.
                if (preferredAvatarUrl != null && gameIDs.Any())
                {
                    string gameIdStr = 
                        gameIDs.First().ToString( CultureInfo.InvariantCulture);
                    string urlStart = ServiceConstants.AvatarHost.ToLowerInvariant() 
                        + "/avatars/" + gameIdStr + "/";

                    if (preferredAvatarUrl.ToLowerInvariant().StartsWith(urlStart))
                    {
                        return preferredAvatarUrl;
                    }
                }

                // User's profile avatar should be used before a game avatar
                var profileAvatarUrl = ProfileAvatarUrl;
                if ( profileAvatarUrl != null )
                {
                    return profileAvatarUrl;
                }

                // Passes all the game IDs to GetRandomPool, which uses them to choose the pool
                // before falling back to all user avatars.
                var randomAvatar = GetRandomAvatar( gameIDs );
                if ( randomAvatar != null )
                {
                    return randomAvatar.FullUrl;
                }
            }

            catch (Exception e)
            {
                // Any failure is logged and the method returns null.
                Logger.Error(e);
            }

            return null;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void AddAvatarGroupDictionary(Dictionary<string, string> avatars)
        {
            // A null dictionary adds nothing and leaves Avatars unchanged.
            if ( avatars != null )
            {
                foreach ( var avatarPair in avatars )
                {
                    // Each pair goes through AddIdentityAvatar, so duplicate names, invalid URLs
                    // and URLs with the site avatar path are dropped.
                    this.AddIdentityAvatar( avatarPair.Key, avatarPair.Value );
                }

                // The check by group name keeps the shared identity group from being added to
                // Avatars twice.
                if ( this.Avatars.All( i => i.Name != L.Avatars_MyAvatars ) )
                {
                    this.Avatars.Add( _identityAvatars );
                }
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public string Save()
        {
            // Serializes only the user groups; group avatars and search results are not included.
            string avatarJson = JsonConvert.SerializeObject(Avatars, Formatting.Indented);
            if ( avatarJson == null )
            {
                return null;
            }

            // The JSON is returned only when it begins with one of two fixed prefixes; otherwise
            // the caller gets null.
            if ( !avatarJson.StartsWith( "UNREADABLE_PREFIX_1" ) && !avatarJson.StartsWith( "UNREADABLE_PREFIX_2" ) )
            {
                return null;
            }

            return avatarJson;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void RaiseProfileAvatarUpdated(string avatarUrl)
        {
            // A local copy of the delegate means an unsubscribe between the check and the call
            // cannot leave a null to invoke. Listeners get null as sender.
            var e = this.ProfileAvatarUpdated;
            if ( e != null )
            {
                e( null, new ProfileAvatarUpdatedEventArgs( avatarUrl ) );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        [MirroredMethod]
        public void GetSearchResults( string search, string view ) 
        {
            var results = new List<AvatarGroup>();
            // An empty search gives an empty result list rather than every avatar.
            if ( search.IsEmpty() )
            {
                SearchResults = results;
                return;
            }

            var collection = Avatars;
            // Only the view "group" searches group avatars; every other value, null included,
            // searches user avatars.
            if ( view == "group" )
            {
                collection = _groupAvatars;
            }

            foreach( var group in collection )
            {
                AvatarGroup groupResults = null;
                foreach( var avatar in group.Avatars )
                {
                    // Matches a substring of the name without regard to case. For example "dra"
                    // matches "Dragon".
                    if ( avatar.Name.ToLowerInvariant().Contains( search.ToLowerInvariant() ) )
                    {
                        // The result group is created on the first match, so groups with no
                        // matches are left out. It copies Name and Root and holds the same avatar
                        // objects.
                        if ( groupResults == null )
                        {
                            groupResults = new AvatarGroup();
                            groupResults.Name = group.Name;
                            groupResults.Root = group.Root;
                            results.Add( groupResults );
                        }
                        groupResults.Avatars.Add( avatar );
                    }
                }
            }
            // A new list is assigned each time, so SetField receives a new reference.
            SearchResults = results;
        }
    }
}
