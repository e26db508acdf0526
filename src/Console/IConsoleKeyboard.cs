/*
 * Describes a keyboard source that exposes its current state and lists of newly pressed and held
 * keys.
 */
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace Infinidrill.Console
{
	public interface IConsoleKeyboard
	{
		KeyboardState CurrentKeyboardState { get; }
		
		IList<Keys> NewlyPressedKeys { get; }

		IList<Keys> HeldKeys { get; }
	}
}
