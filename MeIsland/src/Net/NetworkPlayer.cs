/*
 * Holds one player's identity, team and score, plus links to input, characters and customizations.
 * Each score change is stamped with a version from ScoreVersionHelper's shared counter, so
 * versions grow across all players and show which score changed last. PlayerIndex, name and
 * whether the player is local are fixed at construction. The machine and player IDs are filled in
 * later by the network game.
 */
using MeIsland.Input;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.Repositories;
using MeIsland.Helpers;
using MeIsland.Actors;

namespace MeIsland.Net
{
    public class NetworkPlayer
    {
        private int _score;
        private int _scoreVersion;

        public NetworkPlayer(byte playerIndex, byte team, string name, bool isLocal, int score, bool isAI = false)
        {
            PlayerIndex = playerIndex;
            Team = team;
            Name = name;
            IsLocal = isLocal;
            IsAI = isAI;

            _score = score;
            // A new player takes a fresh version even though no score change has happened.
            _scoreVersion = ScoreVersionHelper.GetNext();
            ForceRespawn = new Timer(500, true);
        }

        public byte MachineId { get; set; }
        public byte PlayerId { get; set; }
        public byte PlayerIndex { get; private set; }
        public byte Team { get; set; }
        public string Name { get; private set; }
        public string ShortName { get; set; }
        public bool IsLocal { get; private set; }
        public bool IsAI { get; private set; }
        public bool IsLeading { get; set; }
        public int Score
        {
            get { return _score; }
            set
            {
                // Setting the same score leaves the version unchanged.
                if (_score != value)
                {
                    _score = value;
                    _scoreVersion = ScoreVersionHelper.GetNext();
                }
            }
        }
        public int ScoreVersion { get { return _scoreVersion; } }
        public bool HasJoined { get; set; }
        public NetworkGame NetworkGame { get; set; }
        public PlayerInput PlayerInput { get; set; }
        public Caveman Caveman { get; set; }
        public Dax Dax { get; set; }
        public Timer ForceRespawn { get; private set; }

        public CustomizationItem[] Customizations { get; set; }

        public void EnsureShortName(SpriteFont font)
        {
            if (ShortName == null)
            {
                // The trimmed name is computed once and cached, so later calls with another font
                // keep the first result.
                ShortName = SpriteFontHelper.TrimString(font, Name, 140);
            }
        }

        public byte[] GetCustomizationIds()
        {
            // IDs come out in Customizations order; the repository's GetByIds turns such an array
            // back into items on the receiving side.
            byte[] bytes = new byte[Customizations.Length];
            for (int i = 0; i < Customizations.Length; i++)
            {
                bytes[i] = Customizations[i].Id;
            }
            return bytes;
        }
    }
}
