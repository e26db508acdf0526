using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Infinidrill
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main (string[] args)
		{
			// Dispose runs even if Run throws, so the game's resources are always released.
			using (InfinidrillGame game = new InfinidrillGame()) {
				// Run blocks until the game exits.
				game.Run ();
			}
		}
	}
}
