using System;
using System.Text.RegularExpressions;
using Dratavo.Logging;

namespace Dratavo.Radium.Voice.Audio
{
	/// <summary>
	/// Provides information about preferred audio devices.
	/// </summary>
	public class AudioDevicePreference
	{
		/// <summary>
		/// Gets an empty device preference, used to signal a default device should be used.
		/// </summary>
		public static readonly AudioDevicePreference Empty = new AudioDevicePreference( null, Guid.Empty );

		/// <summary>
		/// Gets the name of the preferred audio device. Note this is different 
		/// than the name of the device as it appears in the user's OS.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the ID of the preferred audio device.
		/// </summary>
		public Guid ID
		{
			get;
			private set;
		}

		[Obsolete( "Use the constructor which takes a Guid if possible" )]
		public AudioDevicePreference( string name, string guid )
		{
			Guid guidStruct;

			// If the guid doesn't parse, use default
			if( !Guid.TryParse( guid, out guidStruct ) )
			{
				// Only warns when the text is not shaped like a braced guid; a null guid falls
				// back silently.
				if( guid != null && !Regex.IsMatch( guid, "{*-*-*-*-*}" ) )
				{
					Logger.Warn( "The preferred audio device guid does not appear to be valid [" + guid + "]." );
				}

				guidStruct = Guid.Empty;
			}

			// An unparsable or empty guid also drops the name, so the preference reads as the
			// default device.
			Name = ( guidStruct == Guid.Empty ) ? null : name;
			ID = guidStruct;
		}

		public AudioDevicePreference( string name, Guid guid )
		{
			// Name is cleared for an empty guid, which keeps IsDefault and Equals consistent with
			// Empty.
			Name = ( guid == Guid.Empty ) ? null : name;
			ID = guid;
		}

		public override int GetHashCode()
		{
			// Hash combines the same two fields Equals compares, so equal preferences hash
			// equally.
			return ( Name != null ? Name.GetHashCode() : 0 ) ^
				ID.GetHashCode();
		}

		/// <summary>
		/// Gets if this preference describes the "default" device.
		/// </summary>
		public bool IsDefault
		{
			// Name is null exactly when the guid is empty, since both constructors enforce this.
			get { return Name == null; }
		}

		public override bool Equals( object obj )
		{
			var other = obj as AudioDevicePreference;

			if( other == null )
				return false;

			if( ID != other.ID )
				return false;

			if( Name != other.Name )
				return false;

			return true;
		}
	}
}
