/*
 * Draws a score table for a networked match: a header row with the winning score, then one row per
 * player ordered by score. Update keeps two copies of the game's player list, one in network order
 * used only to detect changes and one re-sorted by ScoreComparer for drawing; Draw reads only the
 * sorted copy. Each text is drawn twice, first a translucent black shadow one pixel down and right
 * and then the colored text, with scores right-aligned to a fixed edge.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using MeIsland.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;

namespace MeIsland.Actors.Panels
{
    public class ScorePanel : Node, ISprite
    {
        private readonly MainGame _game;
        private readonly NetworkGame _networkGame;
        private Texture2D _rubyTexture;

        /// <summary>
        /// Glyph drawn beside a player whose Caveman is null, built from a raw character code of
        /// the game font.
        /// </summary>
        private readonly string _skullChar = ((char)0x82).ToString();

        public ScorePanel(MainGame game, NetworkGame networkGame)
        {
            _game = game;
            _networkGame = networkGame;
        }

        public void LoadContent()
        {
            _rubyTexture = _game.ContentManager.Load<Texture2D>("Textures/Ruby");
        }

        public override void Update(GameTime gameTime)
        {
            // Both arrays are rebuilt only when the player list differs, so score changes alone
            // keep the current order until Sort is called again.
            if (HasPlayersChanged())
            {
                _players = _networkGame.NetworkPlayers.ToArray();
                _playersSorted = _networkGame.NetworkPlayers.ToArray();
                Sort();
            }
        }

        /// <summary>
        /// Compares the cached network-order copy entry by entry with the live list using !=, so a
        /// join, a leave or a reordering counts as a change. A length difference returns true
        /// before any indexing, so the loop never reads past either list.
        /// </summary>
        private bool HasPlayersChanged()
        {
            if (_players.Length != _networkGame.NetworkPlayers.Count)
                return true;

            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i] != _networkGame.NetworkPlayers[i])
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Both start empty rather than null, so the first HasPlayersChanged call sees a length
        /// mismatch as soon as any player exists and fills them.
        /// </summary>
        private NetworkPlayer[] _players = new NetworkPlayer[0];
        private NetworkPlayer[] _playersSorted = new NetworkPlayer[0];

        public void Sort()
        {
            Array.Sort<NetworkPlayer>(_playersSorted, _scoreComparer);
        }

        private static readonly ScoreComparer _scoreComparer = new ScoreComparer();
        /// <summary>
        /// Orders highest score first; on equal scores the lower ScoreVersion comes first. Example:
        /// A with score 5 and version 3 against B with score 5 and version 7 returns -1, so A is
        /// listed above B. Array.Sort is not stable, so entries equal in both fields may swap.
        /// </summary>
        private class ScoreComparer : Comparer<NetworkPlayer>
        {
            public override int Compare(NetworkPlayer x, NetworkPlayer y)
            {
                if (x.Score > y.Score)
                    return -1;

                if (x.Score < y.Score)
                    return 1;

                if (x.ScoreVersion < y.ScoreVersion)
                    return -1;

                if (x.ScoreVersion > y.ScoreVersion)
                    return 1;
                return 0;
            }
        }

        private Color _fontShadow = new Color(0,0,0,150);
        private static readonly string WINNING_SCORE_TEXT = "Winning Score";
        public void Draw(ISpriteBatch spriteBatch)
        {
            Vector2 position = Transform.Position;

            string text;
            Vector2 textSize;
            // Right edge of the score column: each score starts at right minus its scaled width,
            // so a 30-pixel-wide score is drawn from X = 160.
            const int right = 190;

            // Draw winning score
            text = _networkGame.GameRules.WinningScore.ToString();
            textSize = Globals.Font.MeasureString(text) * Globals.FontScale;
            // Only X is reset; Y keeps the panel's transform position, so every row starts at X =
            // 0 while the table's vertical placement follows the node.
            position.X = 0;

            spriteBatch.DrawString(Globals.Font, WINNING_SCORE_TEXT, position + new Vector2(1, 1), _fontShadow, Globals.FontScale);
            spriteBatch.DrawString(Globals.Font, WINNING_SCORE_TEXT, position, Color.White, Globals.FontScale);

            position.X = right - textSize.X;
            spriteBatch.DrawString(Globals.Font, text, position + new Vector2(1, 1), _fontShadow, Globals.FontScale);
            spriteBatch.DrawString(Globals.Font, text, position, Color.White, Globals.FontScale);
            position.Y += 10f;
            
            // Draw each player	
            for (int j = 0; j < _playersSorted.Length; j++)
            {
                var player = _playersSorted[j];
                player.EnsureShortName(Globals.Font);

                Color color = Color.White;
                // Only local human players get a highlight color: their slot color from
                // PlayerNameColors, replaced in team games by blue for team 1 and orange-red for
                // any other team. Remote and AI players stay white.
                if (player.IsLocal && !player.IsAI)
                {
					color = _game.PlayerNameColors[ player.PlayerIndex];

                    if (_networkGame.GameRules.IsTeamGame)
                        color = player.Team == 1 ? Color.Blue : Color.OrangeRed;
                }

                text = player.Score.ToString();
                textSize = Globals.Font.MeasureString(text) * Globals.FontScale;
				
				// Rows sit 20 apart; with the 10 added after the header, the first player row
				// lands 30 below the header.
				position.Y += 20;
                position.X = 0;
                spriteBatch.DrawString(Globals.Font, player.ShortName, position + Vector2.One, _fontShadow, Globals.FontScale);
				spriteBatch.DrawString(Globals.Font, player.ShortName, position, color, Globals.FontScale);
				
                position.X = right - textSize.X;
                spriteBatch.DrawString(Globals.Font, text, new Vector2(position.X + 1, position.Y + 1), _fontShadow, Globals.FontScale);
                spriteBatch.DrawString(Globals.Font, text, position, color, Globals.FontScale);

                // Players without a caveman get the glyph at X = 200, just past the right-aligned
                // score column.
                if (player.Caveman == null)
                {
                    position.X = 200;
                    spriteBatch.DrawString(Globals.Font, _skullChar, new Vector2(position.X + 1, position.Y + 1), _fontShadow, Globals.FontScale);
                    spriteBatch.DrawString(Globals.Font, _skullChar, position, color, Globals.FontScale);
                }
            }
        }
    }
}
