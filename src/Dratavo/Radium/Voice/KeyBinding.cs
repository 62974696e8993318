using Dratavo.Radium.Desktop.Models.Keybind;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Dratavo.Radium.Voice
{
	/// <summary>
	/// A keybind for a voice channel.
	/// </summary>
	public class KeyBinding
	{
		#region Fields

		/// <summary>
		/// Starts as an empty string and is never null once set through KeyName.
		/// </summary>
		private string _keyName;
		private int _key;
		private LagunaInputModifier _keyMods;
		private bool _enabled;
		private string _bindType;
		private InputTypes _inputType;
		private bool _isToggleable;
		private bool _isToggle;

		#endregion

		/// <summary>
		/// Backing key number for this keybind.
		/// </summary>
		public int Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}

		/// <summary>
		/// The human-readable name for this keybind.
		/// </summary>
		public string KeyName
		{
			get
			{
				return _keyName;
			}
			set
			{
				// Null is stored as an empty string so the StartsWith checks below never see null.
				if (value == null)
					value = "";
				// Left and right variants collapse into one name, so the side pressed cannot be
				// recovered from KeyName.
				switch (value)
				{
					case "LeftControl":
						//  Convert LeftControl and RightControl for server
						{
							_keyName = "Control";
							break;
						}
					case "RightControl":
						{
							_keyName = "Control";
							break;
						}
					case "LeftAlt":
						//  Convert LeftAlt and RightAlt for server
						{
							_keyName = "Alt";
							break;
						}
					case "RightAlt":
						{
							_keyName = "Alt";
							break;
						}
					case "ScrollWheelUp":
						//  Convert Mouse Scrollwheel Up and Down
						{
							_keyName = "MouseScrollUp";
							break;
						}
					case "ScrollWheelDown":
						{
							_keyName = "MouseScrollDown";
							break;
						}
					case "LeftWindows":
						// Convert Left and right windows keys
						{
							_keyName = "Windows";
							break;
						}
					case "RightWindows":
						{
							_keyName = "Windows";
							break;
						}
					default:
						{
							_keyName = value;
							break;
						}
				}
				//  Remove D from D1 - D9 as a human readable presentation
				if (_keyName.StartsWith("D") && _keyName.Length == 2)
					_keyName = _keyName.Remove(0, 1);
				//  Apply spaces for the mouse buttons for a human readable presentation
				if (_keyName.StartsWith("Mouse") && _keyName.Length == 11)
					_keyName = _keyName.Insert(10, " ");
			}
		}

		/// <summary>
		/// The keyboard modifiers required for this keybind.
		/// </summary>
		public LagunaInputModifier KeyMods
		{
			get
			{
				return _keyMods;
			}
			set
			{
				_keyMods = value;
			}
		}

		/// <summary>
		/// Whether or not this keybind is actively looking for keyboard inputs.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool IsEnabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
			}
		}

		/// <summary>
		/// The type of keybind.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string KeybindType
		{
			get
			{
				return _bindType;
			}
			set
			{
				_bindType = value;
			}
		}

		/// <summary>
		/// Keyboard/Keyboard Hook/Slack controller input type
		/// </summary>
		public InputTypes InputType
		{
			get
			{
				return _inputType;
			}
			set
			{
				_inputType = value;
			}
		}

		/// <summary>
		/// Whether or not the key is toggeable
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool IsToggleable
		{
			get
			{
				return _isToggleable;
			}
			set
			{
				_isToggleable = value;
			}
		}

		/// <summary>
		/// Indicates whether toggle is on or off
		/// </summary>
		[Obsolete]
		public bool IsToggle
		{
			get
			{
				return _isToggle;
			}
			set
			{
				_isToggle = value;
			}
		}

		/// <summary>
		/// Fills in default values for this class.
		/// </summary>
		public KeyBinding()
		{
			_keyName = "";
		}
	}
}
