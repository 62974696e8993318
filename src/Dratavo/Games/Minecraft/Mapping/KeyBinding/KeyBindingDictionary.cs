/*
 * Holds a fixed lookup table that turns key names such as "KeyA", "ArrowUp" or "Numpad5" into the
 * two spellings a Minecraft key option can take: a numeric string for the old format and a dotted
 * "key.keyboard.*" name for the new one. KeyBindingFormat is the pair stored for each key, and
 * KeyBindingMapper reads the table and picks one side of the pair. The table is built once, the
 * first time the static class is touched. The code shown here only reads it.
 */
using System.Collections.Generic;

namespace Dratavo.Games.Minecraft.Mapping.KeyBinding
{
	/// <summary>
	/// Static holder only: its whole state is the single shared Mappings table, which the static
	/// initializer builds before first access. If that initializer throws, every later use of the
	/// class fails with TypeInitializationException and the build is not retried. The readonly
	/// modifier on the field below only blocks reassignment. Code in this assembly can still add or
	/// remove entries at run time, and every caller would see the change.
	/// </summary>
	internal static class KeyBindingDictionary
	{
		/// <summary>
		/// Lookups use the default ordinal, case-sensitive string comparer, so "keya" or "Key A"
		/// miss and get the mapper's fallback. Each entry goes through Dictionary.Add, so a
		/// repeated key throws ArgumentException while the type initializes rather than overwriting
		/// the earlier entry. Escape holds "1" and "key.keyboard.unknown", the same pair
		/// KeyBindingMapper returns for unlisted names, so the two cases give identical output.
		/// Example: "KeyW" yields "17" in the old format and "key.keyboard.w" in the new one.
		/// </summary>
		public static readonly Dictionary<string, KeyBindingFormat> Mappings = new()
		{
			{ "Escape", new KeyBindingFormat { OldFormat = "1", NewFormat = "key.keyboard.unknown" } },
			{ "ControlLeft", new KeyBindingFormat { OldFormat = "29", NewFormat = "key.keyboard.left.control" } },
			{ "ControlRight", new KeyBindingFormat { OldFormat = "157", NewFormat = "key.keyboard.right.control" } },
			{ "ShiftLeft", new KeyBindingFormat { OldFormat = "42", NewFormat = "key.keyboard.left.shift" } },
			{ "ShiftRight", new KeyBindingFormat { OldFormat = "54", NewFormat = "key.keyboard.right.shift" } },
			{ "AltLeft", new KeyBindingFormat { OldFormat = "56", NewFormat = "key.keyboard.left.alt" } },
			{ "AltRight", new KeyBindingFormat { OldFormat = "184", NewFormat = "key.keyboard.right.alt" } },
			{ "MetaLeft", new KeyBindingFormat { OldFormat = "219", NewFormat = "key.keyboard.left.meta" } },
			{ "MetaRight", new KeyBindingFormat { OldFormat = "220", NewFormat = "key.keyboard.right.meta" } },
			{ "ArrowUp", new KeyBindingFormat { OldFormat = "200", NewFormat = "key.keyboard.up" } },
			{ "ArrowDown", new KeyBindingFormat { OldFormat = "208", NewFormat = "key.keyboard.down" } },
			{ "ArrowLeft", new KeyBindingFormat { OldFormat = "203", NewFormat = "key.keyboard.left" } },
			{ "ArrowRight", new KeyBindingFormat { OldFormat = "205", NewFormat = "key.keyboard.right" } },
			{ "Enter", new KeyBindingFormat { OldFormat = "28", NewFormat = "key.keyboard.enter" } },
			{ "Space", new KeyBindingFormat { OldFormat = "57", NewFormat = "key.keyboard.space" } },
			{ "Backspace", new KeyBindingFormat { OldFormat = "14", NewFormat = "key.keyboard.backspace" } },
			{ "Tab", new KeyBindingFormat { OldFormat = "15", NewFormat = "key.keyboard.tab" } },
			{ "Delete", new KeyBindingFormat { OldFormat = "211", NewFormat = "key.keyboard.delete" } },
			{ "Insert", new KeyBindingFormat { OldFormat = "210", NewFormat = "key.keyboard.insert" } },
			{ "Home", new KeyBindingFormat { OldFormat = "199", NewFormat = "key.keyboard.home" } },
			{ "End", new KeyBindingFormat { OldFormat = "207", NewFormat = "key.keyboard.end" } },
			{ "PageUp", new KeyBindingFormat { OldFormat = "201", NewFormat = "key.keyboard.page.up" } },
			{ "PageDown", new KeyBindingFormat { OldFormat = "209", NewFormat = "key.keyboard.page.down" } },
			{ "Semicolon", new KeyBindingFormat { OldFormat = "39", NewFormat = "key.keyboard.semicolon" } },
			{ "Quote", new KeyBindingFormat { OldFormat = "40", NewFormat = "key.keyboard.quote" } },
			{ "Backquote", new KeyBindingFormat { OldFormat = "41", NewFormat = "key.keyboard.backquote" } },
			{ "Backslash", new KeyBindingFormat { OldFormat = "43", NewFormat = "key.keyboard.backslash" } },
			{ "Comma", new KeyBindingFormat { OldFormat = "51", NewFormat = "key.keyboard.comma" } },
			{ "Period", new KeyBindingFormat { OldFormat = "52", NewFormat = "key.keyboard.period" } },
			{ "Slash", new KeyBindingFormat { OldFormat = "53", NewFormat = "key.keyboard.slash" } },
			{ "PrintScreen", new KeyBindingFormat { OldFormat = "183", NewFormat = "key.keyboard.printscreen" } },
			{ "ScrollLock", new KeyBindingFormat { OldFormat = "70", NewFormat = "key.keyboard.scrolllock" } },
			{ "Pause", new KeyBindingFormat { OldFormat = "197", NewFormat = "key.keyboard.pause" } },
			{ "VolumeUp", new KeyBindingFormat { OldFormat = "169", NewFormat = "key.keyboard.volume.up" } },
			{ "VolumeDown", new KeyBindingFormat { OldFormat = "170", NewFormat = "key.keyboard.volume.down" } },
			{ "PlayPause", new KeyBindingFormat { OldFormat = "171", NewFormat = "key.keyboard.play.pause" } },
			{ "NextTrack", new KeyBindingFormat { OldFormat = "172", NewFormat = "key.keyboard.next.track" } },
			{ "PrevTrack", new KeyBindingFormat { OldFormat = "173", NewFormat = "key.keyboard.prev.track" } },
			{ "Digit1", new KeyBindingFormat { OldFormat = "2", NewFormat = "key.keyboard.1" } },
			{ "Digit2", new KeyBindingFormat { OldFormat = "3", NewFormat = "key.keyboard.2" } },
			{ "Digit3", new KeyBindingFormat { OldFormat = "4", NewFormat = "key.keyboard.3" } },
			{ "Digit4", new KeyBindingFormat { OldFormat = "5", NewFormat = "key.keyboard.4" } },
			{ "Digit5", new KeyBindingFormat { OldFormat = "6", NewFormat = "key.keyboard.5" } },
			{ "Digit6", new KeyBindingFormat { OldFormat = "7", NewFormat = "key.keyboard.6" } },
			{ "Digit7", new KeyBindingFormat { OldFormat = "8", NewFormat = "key.keyboard.7" } },
			{ "Digit8", new KeyBindingFormat { OldFormat = "9", NewFormat = "key.keyboard.8" } },
			{ "Digit9", new KeyBindingFormat { OldFormat = "10", NewFormat = "key.keyboard.9" } },
			{ "Digit0", new KeyBindingFormat { OldFormat = "11", NewFormat = "key.keyboard.0" } },
			{ "Numpad0", new KeyBindingFormat { OldFormat = "82", NewFormat = "key.keyboard.numpad0" } },
			{ "Numpad1", new KeyBindingFormat { OldFormat = "79", NewFormat = "key.keyboard.numpad1" } },
			{ "Numpad2", new KeyBindingFormat { OldFormat = "80", NewFormat = "key.keyboard.numpad2" } },
			{ "Numpad3", new KeyBindingFormat { OldFormat = "81", NewFormat = "key.keyboard.numpad3" } },
			{ "Numpad4", new KeyBindingFormat { OldFormat = "75", NewFormat = "key.keyboard.numpad4" } },
			{ "Numpad5", new KeyBindingFormat { OldFormat = "76", NewFormat = "key.keyboard.numpad5" } },
			{ "Numpad6", new KeyBindingFormat { OldFormat = "77", NewFormat = "key.keyboard.numpad6" } },
			{ "Numpad7", new KeyBindingFormat { OldFormat = "71", NewFormat = "key.keyboard.numpad7" } },
			{ "Numpad8", new KeyBindingFormat { OldFormat = "72", NewFormat = "key.keyboard.numpad8" } },
			{ "Numpad9", new KeyBindingFormat { OldFormat = "73", NewFormat = "key.keyboard.numpad9" } },
			{ "NumpadMultiply", new KeyBindingFormat { OldFormat = "55", NewFormat = "key.keyboard.numpad.multiply" } },
			{ "NumpadAdd", new KeyBindingFormat { OldFormat = "78", NewFormat = "key.keyboard.numpad.add" } },
			{ "NumpadSubtract", new KeyBindingFormat { OldFormat = "74", NewFormat = "key.keyboard.numpad.subtract" } },
			{ "NumpadDecimal", new KeyBindingFormat { OldFormat = "83", NewFormat = "key.keyboard.numpad.decimal" } },
			{ "NumpadEnter", new KeyBindingFormat { OldFormat = "156", NewFormat = "key.keyboard.numpad.enter" } },
			{ "F1", new KeyBindingFormat { OldFormat = "59", NewFormat = "key.keyboard.f1" } },
			{ "F2", new KeyBindingFormat { OldFormat = "60", NewFormat = "key.keyboard.f2" } },
			{ "F3", new KeyBindingFormat { OldFormat = "61", NewFormat = "key.keyboard.f3" } },
			{ "F4", new KeyBindingFormat { OldFormat = "62", NewFormat = "key.keyboard.f4" } },
			{ "F5", new KeyBindingFormat { OldFormat = "63", NewFormat = "key.keyboard.f5" } },
			{ "F6", new KeyBindingFormat { OldFormat = "64", NewFormat = "key.keyboard.f6" } },
			{ "F7", new KeyBindingFormat { OldFormat = "65", NewFormat = "key.keyboard.f7" } },
			{ "F8", new KeyBindingFormat { OldFormat = "66", NewFormat = "key.keyboard.f8" } },
			{ "F9", new KeyBindingFormat { OldFormat = "67", NewFormat = "key.keyboard.f9" } },
			{ "F10", new KeyBindingFormat { OldFormat = "68", NewFormat = "key.keyboard.f10" } },
			{ "F11", new KeyBindingFormat { OldFormat = "87", NewFormat = "key.keyboard.f11" } },
			{ "F12", new KeyBindingFormat { OldFormat = "88", NewFormat = "key.keyboard.f12" } },
			{ "F13", new KeyBindingFormat { OldFormat = "100", NewFormat = "key.keyboard.f13" } },
			{ "F14", new KeyBindingFormat { OldFormat = "101", NewFormat = "key.keyboard.f14" } },
			{ "F15", new KeyBindingFormat { OldFormat = "102", NewFormat = "key.keyboard.f15" } },
			{ "F16", new KeyBindingFormat { OldFormat = "103", NewFormat = "key.keyboard.f16" } },
			{ "F17", new KeyBindingFormat { OldFormat = "104", NewFormat = "key.keyboard.f17" } },
			{ "F18", new KeyBindingFormat { OldFormat = "105", NewFormat = "key.keyboard.f18" } },
			{ "F19", new KeyBindingFormat { OldFormat = "113", NewFormat = "key.keyboard.f19" } },
			{ "KeyA", new KeyBindingFormat { OldFormat = "30", NewFormat = "key.keyboard.a" } },
			{ "KeyB", new KeyBindingFormat { OldFormat = "48", NewFormat = "key.keyboard.b" } },
			{ "KeyC", new KeyBindingFormat { OldFormat = "46", NewFormat = "key.keyboard.c" } },
			{ "KeyD", new KeyBindingFormat { OldFormat = "32", NewFormat = "key.keyboard.d" } },
			{ "KeyE", new KeyBindingFormat { OldFormat = "18", NewFormat = "key.keyboard.e" } },
			{ "KeyF", new KeyBindingFormat { OldFormat = "33", NewFormat = "key.keyboard.f" } },
			{ "KeyG", new KeyBindingFormat { OldFormat = "34", NewFormat = "key.keyboard.g" } },
			{ "KeyH", new KeyBindingFormat { OldFormat = "35", NewFormat = "key.keyboard.h" } },
			{ "KeyI", new KeyBindingFormat { OldFormat = "23", NewFormat = "key.keyboard.i" } },
			{ "KeyJ", new KeyBindingFormat { OldFormat = "36", NewFormat = "key.keyboard.j" } },
			{ "KeyK", new KeyBindingFormat { OldFormat = "37", NewFormat = "key.keyboard.k" } },
			{ "KeyL", new KeyBindingFormat { OldFormat = "38", NewFormat = "key.keyboard.l" } },
			{ "KeyM", new KeyBindingFormat { OldFormat = "50", NewFormat = "key.keyboard.m" } },
			{ "KeyN", new KeyBindingFormat { OldFormat = "49", NewFormat = "key.keyboard.n" } },
			{ "KeyO", new KeyBindingFormat { OldFormat = "24", NewFormat = "key.keyboard.o" } },
			{ "KeyP", new KeyBindingFormat { OldFormat = "25", NewFormat = "key.keyboard.p" } },
			{ "KeyQ", new KeyBindingFormat { OldFormat = "16", NewFormat = "key.keyboard.q" } },
			{ "KeyR", new KeyBindingFormat { OldFormat = "19", NewFormat = "key.keyboard.r" } },
			{ "KeyS", new KeyBindingFormat { OldFormat = "31", NewFormat = "key.keyboard.s" } },
			{ "KeyT", new KeyBindingFormat { OldFormat = "20", NewFormat = "key.keyboard.t" } },
			{ "KeyU", new KeyBindingFormat { OldFormat = "22", NewFormat = "key.keyboard.u" } },
			{ "KeyV", new KeyBindingFormat { OldFormat = "47", NewFormat = "key.keyboard.v" } },
			{ "KeyW", new KeyBindingFormat { OldFormat = "17", NewFormat = "key.keyboard.w" } },
			{ "KeyX", new KeyBindingFormat { OldFormat = "45", NewFormat = "key.keyboard.x" } },
			{ "KeyY", new KeyBindingFormat { OldFormat = "21", NewFormat = "key.keyboard.y" } },
			{ "KeyZ", new KeyBindingFormat { OldFormat = "44", NewFormat = "key.keyboard.z" } }
		};
	}

	/// <summary>
	/// Mutable pair holding the two spellings of one key. Both properties start as null, and
	/// nothing here validates them. Every table entry sets both. KeyBindingMapper returns whichever
	/// one it picks without a null check, so an entry that left one unset would hand null to the
	/// caller. Instances are shared by reference from the static table, so changing a property on
	/// one alters the result of every later lookup for that key.
	/// </summary>
	internal class KeyBindingFormat
	{
		/// <summary>
		/// Numeric value kept as a string, for example "30" for KeyA, and returned when the mapper
		/// is asked for the old format. It is handed back as-is with no parsing, so a non-numeric
		/// value would pass through unchanged.
		/// </summary>
		public string OldFormat { get; set; }
		/// <summary>
		/// Dotted name returned when the mapper is asked for the new format, for example
		/// "key.keyboard.page.up" for PageUp. Like OldFormat it is returned verbatim, so its case
		/// and dots must already be exactly what the consumer expects.
		/// </summary>
		public string NewFormat { get; set; }
	}
}
