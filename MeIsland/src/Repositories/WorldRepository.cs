/*
 * Keeps the fixed list of selectable worlds and, once Load has run, their ids and preview
 * textures. A world's id is its array index, so Get(byte) indexes directly, and the order of
 * entries decides which preview each world gets.
 */
using Bismuth.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Repositories
{
    public class WorldRepository
    {
        private readonly IContentManager _contentManager;

        /// <summary>
        /// Descriptions carry their own \n line breaks.
        /// </summary>
        private readonly WorldInfo[] _worlds = new WorldInfo[]
        {
            new WorldInfo
            {
                Name = "Tropical Island",
                AssetName = "Worlds/Tropical",
                Song = "song002",
                Description = "The best island ever!\nyou must claim it!"
            },
            new WorldInfo
            {
                Name = "Green Forest",
                AssetName = "Worlds/Forest",
                Song = "music_BeneathTheMud",
                Description = "Swing between the tree\ntops with your forest\nfriends."
            },
            new WorldInfo
            {
                Name = "Hot Volcano",
                AssetName = "Worlds/Volcano",
                Song = "song_LavaRock",
                Description = "Why is there so much\nfire everywhere?!\nBurn... Burn... BURN!!!"
            },
            new WorldInfo
            {
                Name = "Swinging Swamp",
                AssetName = "Worlds/Swamp",
                Song = "KobraRunningAlongTheStream",
                Description = "You wanna fight over\nthis miserable swamp?\nI mean... really?"
            },
            new WorldInfo
            {
                Name = "Big Island",
                AssetName = "Worlds/Big",
                Song = "song002",
                Description = "Bigger IS better!...\n...And size DOES matter!"
            },
            new WorldInfo
            {
                Name = "SPORT",
                AssetName = "Worlds/Sport",
                Song = "KobraRunningAlongTheStream",
                Description = "Let's get ready to\nrumble! How far will\nyour team make it\nin the rock league?"
            },
            new WorldInfo
            {
                Name = "Rolling Rocks",
                AssetName = "Worlds/Desert",
                Song = "CowboyCaveman",
                Description = "Wow! A hot desert!\nDon't roll off!"
            }
        };

        public WorldRepository(IContentManager contentManager)
        {
            _contentManager = contentManager;
        }

        public void Load()
        {
            for (int worldsIndex = 0; worldsIndex < _worlds.Length; worldsIndex++)
            {
                // Ids are assigned here rather than in the initializers, so every Id is 0 before
                // Load. Previews are found by index: the third world loads Textures/Previews/2.
                _worlds[worldsIndex].Id = (byte)worldsIndex;
                _worlds[worldsIndex].Preview = _contentManager.Load<Texture2D>("Textures/Previews/" + worldsIndex);
            }
        }

        public WorldInfo[] Get()
        {
            // Returns the backing array itself, so changes made by callers affect the repository.
            return _worlds;
        }

        public WorldInfo Get(byte id)
        {
            // An id at or past the array length throws IndexOutOfRangeException.
            return _worlds[id];
        }
    }
}
