/*
 * Builds a per-team score list from the network players and draws it in the top-right corner.
 * Update rebuilds it only when the player list changes: it adds teams that have players, drops
 * teams that have none, sums each team's score and sorts. The sort puts higher scores first, and
 * on a tie the smaller ScoreVersion first, a value refreshed from ScoreVersionHelper whenever a
 * team's score changes. Draw renders a column of team colour icons and, beside it, each team's
 * score right-aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.Net;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Actors.Panels
{
    public class TeamScorePanel : Node, ISprite
    {
        private static readonly TeamScoreComparer _teamScoreComparer = new TeamScoreComparer();
        private readonly MainGame _game;
        private readonly MeIsland.Net.NetworkGame _networkGame;
        /// <summary>
        /// Indexed by team number, so every team number must be a valid index into the loaded
        /// frames.
        /// </summary>
        private SpriteFrame[] _teamColors;

        public List<TeamInfo> Teams { get { return _teams; } }

        /// <summary>
        /// Snapshot of the last seen player list, compared by reference to detect changes.
        /// </summary>
        private NetworkPlayer[] _players = new NetworkPlayer[0];
        private Color _fontShadow = new Color(0, 0, 0, 150);
        private readonly List<TeamInfo> _teams = new List<TeamInfo>();

        public TeamScorePanel(MainGame game, MeIsland.Net.NetworkGame networkGame)
        {
            _game = game;
            _networkGame = networkGame;
        }

        public void LoadContent()
        {
            _teamColors = _game.ContentManager.Load<SpriteFrame[]>(@"SpriteSheets/TeamColors");
        }

        public TeamInfo GetTeamFor(NetworkPlayer player)
        {
            for (int i = 0; i < _teams.Count; i++)
            {
                TeamInfo teamInfo = _teams[i];

                if (teamInfo.Team == player.Team)
                    return teamInfo;
            }

            // Returns null when no listed team matches the player's team.
            return null;
        }

        public override void Update(GameTime gameTime)
        {
            if (HasPlayersChanged())
            {
                _players = _networkGame.NetworkPlayers.ToArray();

                #region Add Missing Teams
                for (int i = 0; i < _players.Length; i++)
                {
                    int team = _players[i].Team;

                    // Each new team starts at score 0 with a fresh ScoreVersion.
                    if (!_teams.Any(t => t.Team == team))
                    {
                        _teams.Add(new TeamInfo() { Team = team, ScoreVersion = ScoreVersionHelper.GetNext() });
                    }
                }
                #endregion

                #region Remove Dead Teams
                for (int i = 0; i < _teams.Count; i++)
                {
                    // A team with no remaining players is removed; i steps back so the next team
                    // is not skipped.
                    if (!_players.Any(p => p.Team == _teams[i].Team))
                    {
                        _teams.RemoveAt(i);
                        i--;
                    }
                }
                #endregion

                // Scores are summed from the snapshot, so they change only when this method runs,
                // here or through an outside call.
                UpdateTeamScore();

                Sort();
            }
        }

        private bool HasPlayersChanged()
        {
            // A different count or any differing reference at the same index counts as a change,
            // so a reordered list triggers a rebuild.
            if (_players.Length != _networkGame.NetworkPlayers.Count)
                return true;

            for (int i = 0; i < _players.Length; i++)
            {
                if (!ReferenceEquals(_players[i], _networkGame.NetworkPlayers[i]))
                    return true;
            }

            return false;
        }

        public void Sort()
        {
            if (_teams.Count > 0)
            {
                _teams.Sort(_teamScoreComparer);
            }
        }

        public void UpdateTeamScore()
        {
            if (_teams.Count > 0)
            {
                for (int i = 0; i < _teams.Count; i++)
                {
                    TeamInfo team = _teams[i];

                    // Sums the scores of every player on this team, for example 4 and 7 giving 11.
                    var score = _players.Where(p => p.Team == team.Team).Sum(p => p.Score);

                    if (score != team.Score)
                    {
                        team.Score = score;
                        // Only a real score change gets a new version, which decides the order
                        // among teams with equal scores.
                        team.ScoreVersion = ScoreVersionHelper.GetNext();
                    }
                }
            }
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            int width = _game.ResolutionManager.VirtualViewport.Width;
            // The icon column starts 20 units from the right edge of the virtual viewport.
            Vector2 pos = new Vector2(width - 20, 0f);

            for (int i = 0; i < _teams.Count; i++)
            {
                var info = _teams[i];
                var spriteFrame = _teamColors[info.Team];

                // Icons go through the game's XNA sprite batch rather than the passed-in one.
                _game.XnaSpriteBatch.Draw(spriteFrame.Texture, pos, spriteFrame.Rectangle, Color.White);
                pos.Y += 20;
            }

            pos.Y = 0f;

            for (int i = 0; i < _teams.Count; i++)
            {
                var info = _teams[i];
                var str = info.Score.ToString();
                Vector2 size =  Globals.Font.MeasureString(str) * Globals.FontScale;

                // Right-aligns the score 6 units left of the icons. With a width of 1280 and text
                // 30 wide, x is 1224 and the text ends at 1254.
                pos.X = width - (20 + 6 + size.X);

                spriteBatch.DrawString(Globals.Font, str, new Vector2(pos.X + 1, pos.Y + 1), _fontShadow, Globals.FontScale);
                spriteBatch.DrawString(Globals.Font, str, pos, Color.White, Globals.FontScale);

                pos.Y += 20f;
            }
        }

        class TeamScoreComparer : Comparer<TeamInfo>
        {
            public override int Compare(TeamInfo x, TeamInfo y)
            {
                // Higher scores come first.
                if (x.Score > y.Score) //Sort desecending
                {
                    return -1;
                }

                if (x.Score < y.Score) //Sort desecending
                {
                    return 1;
                }

                // On equal scores, the team with the smaller ScoreVersion comes first. Equal
                // scores and versions compare as 0.
                if (x.ScoreVersion < y.ScoreVersion)
                {
                    return -1;
                }

                if (x.ScoreVersion > y.ScoreVersion)
                {
                    return 1;
                }

                return 0; 
            }
        }
    }

    public class TeamInfo
    {
        public int Team;
        public int Score;
        public int ScoreVersion;
    }
}
