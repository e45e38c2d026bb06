/*
 * Draws one row of the server list: a highlight when selected or hovered, a scaled world preview,
 * the server name, a player count and a right-aligned ping. The row's Item is read as a
 * ServerInfo, and its WorldId picks which world's preview is drawn.
 */
using Bismuth.Framework;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Sprites;
using MeIsland.Helpers;
using MeIsland.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.UI
{
	public class ServerListBoxItem : ListBoxItem
	{
		public override void Initialize()
		{
			base.Initialize();

			// Height
			var bounds = Bounds;
			// Fixes the row height at 44; the preview scale and the text offsets of 3 and 23 in
			// Draw are sized for this height.
			bounds.Max.Y = 44;
			Bounds = bounds;
		}

		public override void Draw(ISpriteBatch spriteBatch)
		{
			var game = MainGame.Instance;

			// Choose background color
			var backgroundColor = IsSelected ? Color.DarkRed :
				IsMouseOver ? Color.DarkRed * 0.2f : Color.Transparent;

			// Choose text color
			var textColor = IsSelected ? Color.White : Color.DarkRed;

			// Draw background
			if (backgroundColor != Color.Transparent)
			{
				game.XnaSpriteBatch.Draw(
					Texture2DHelper.WhitePixel,
					(Bounds + Transform.WorldPosition).ToRectangle(),
					backgroundColor);
			}

			// Get bounds
			var bounds = Bounds;

			// Data
			var serverInfo = (ServerInfo)Item;
			var world = game.WorldRepository.Get(serverInfo.WorldId);

			// Texts
			var players = serverInfo.Players.ToString();
			// A limit of zero or less shows only the count, for example "3", while a limit of 8
			// gives "3/8".
			if (serverInfo.MaxPlayers > 0)
			{
				players += "/" + serverInfo.MaxPlayers;
			}

			// Preview
			var previewScale = new Vector2();
			// With Max.Y at 44 this gives 36/256 = 0.140625, leaving 4 pixels above and below, and
			// the 1280/720 factor makes X 0.25.
			previewScale.Y = (bounds.Max.Y - 8) / 256;
			previewScale.X = previewScale.Y * 1280 / 720; // Aspect ratio is always 16:9
			spriteBatch.Draw(
				world.Preview,
				Transform.WorldPosition + new Vector2(6, 4),
				null,
				Color.White,
				0,
				Vector2.Zero,
				previewScale,
				SpriteEffects.None,
				0);

			// Server name
			spriteBatch.DrawString(
				Font,
				serverInfo.ServerName,
				Transform.WorldPosition + new Vector2(76, 3),
				textColor,
				FontScale);

			// Players
			spriteBatch.DrawString(
				Font,
				players,
				Transform.WorldPosition + new Vector2(76, 23),
				textColor,
				FontScale);

			// Ping
			var ping = "Ping: " + serverInfo.Latency.ToString("N0");
			// The measured width puts the ping's right edge 8 pixels in from the row's right
			// bound.
			var pingMeasure = Font.MeasureString(ping) * FontScale;
			spriteBatch.DrawString(
				Font,
				ping,
				Transform.WorldPosition + new Vector2(bounds.Max.X - pingMeasure.X - 8, 23),
				textColor,
				FontScale);
		}
	}
}
