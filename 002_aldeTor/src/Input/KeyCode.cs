namespace aldeTor.Input
{
	/// <summary>
	/// Indices into Keyboard.keys, one slot per key of the 323 the keyboard holds: printable keys
	/// are their ASCII codes, the keypad and the keys beyond follow from 256. Nothing feeds the
	/// keyboard on this platform, so only the keys the game maps are named.
	/// </summary>
	public enum KeyCode
	{
		Enter = 13,
		Escape = 27,
		Space = 32,
		a = 97,
		c = 99,
		d = 100,
		k = 107,
		p = 112,
		s = 115,
		w = 119,
		x = 120,
		KP_2 = 258,
		KP_4 = 260,
		KP_6 = 262,
		KP_8 = 264,
		KeypadEnter = 271,
		Up = 273,
		Down = 274,
		Right = 275,
		Left = 276,
		F1 = 282,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F10 = 291,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306
	}
}
