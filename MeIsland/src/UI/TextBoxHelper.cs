/*
 * Turns the keys pressed this frame into the text they type, which TextBox appends to its Text.
 * Only letters, digits from both rows, space, period, hyphen and underscore produce characters.
 */
using Bismuth.Framework.Input;
using Microsoft.Xna.Framework.Input;
using System;

namespace MeIsland.UI
{
	public static class TextBoxHelper
	{
		private static readonly Keys[] _numberKeys = new Keys[]
		{
			Keys.D0, Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9
		};

		private static readonly Keys[] _numpadNumberKeys = new Keys[]
		{
			Keys.NumPad0, Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.NumPad4,
			Keys.NumPad5, Keys.NumPad6, Keys.NumPad7, Keys.NumPad8, Keys.NumPad9
		};

		private static readonly Keys[] _alphaKeys = new Keys[]
		{
			Keys.A, Keys.B, Keys.C, Keys.D, Keys.E, Keys.F, Keys.G, Keys.H, Keys.I,
			Keys.J, Keys.K, Keys.L, Keys.M, Keys.N, Keys.O, Keys.P, Keys.Q, Keys.R,
			Keys.S, Keys.T, Keys.U, Keys.V, Keys.W, Keys.X, Keys.Y, Keys.Z
		};

		public static string KeyPress(KeyboardState ks)
		{
			// Several keys pressed in one frame are appended in a fixed order: letters, top-row
			// digits, numpad digits, then space, period and hyphen.
			string pressed = string.Empty;
			foreach (var key in _alphaKeys)
			{
				if (ks.IsKeyPressedOnce(key))
				{
					pressed += key.ToString();
				}
			}
			foreach (var key in _numberKeys)
			{
				if (ks.IsKeyPressedOnce(key))
				{
					// The enum name "D7" yields its second character, '7'.
					pressed += key.ToString().ToCharArray()[1];
				}
			}
			foreach (var key in _numpadNumberKeys)
			{
				if (ks.IsKeyPressedOnce(key))
				{
					// Likewise "NumPad7" yields the character at index 6, '7'.
					pressed += key.ToString().ToCharArray()[6];
				}
			}

			// Space and period
			if (ks.IsKeyPressedOnce(Keys.Space))
			{
				pressed += " ";
			}
			if (ks.IsKeyPressedOnce(Keys.OemPeriod))
			{
				pressed += ".";
			}

			// Hyphen and underscore
			if (ks.IsKeyPressedOnce(Keys.OemMinus))
			{
				if (!ks.IsKeyDown(Keys.LeftShift) &&
					!ks.IsKeyDown(Keys.RightShift))
				{
					pressed += "-";
				}
				else
				{
					pressed += "_";
				}
			}

			// Lowercase unless shift is held
			if (!ks.IsKeyDown(Keys.LeftShift) &&
				!ks.IsKeyDown(Keys.RightShift))
			{
				// Letters come from enum names in upper case, so without shift "A" becomes "a";
				// digits and symbols are unchanged.
				pressed = pressed.ToLower();
			}

			// Done
			return pressed;
		}

		/// <summary>
		/// Reports whether a key is one of the 26 letter keys.
		/// </summary>
		private static bool IsKeyOK(Keys key)
		{
			foreach (var alphaKey in _alphaKeys)
			{
				if (key == alphaKey)
				{
					return true;
				}
			}

			return false;
		}
	}
}
