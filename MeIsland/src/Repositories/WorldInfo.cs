/*
 * Plain description of one playable world; WorldRepository.Load fills Id and Preview, and ToString
 * returns Name so lists show it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Repositories
{
    public class WorldInfo
    {
        public byte Id { get; set; }
        public string Name { get; set; }
        public string Song { get; set; }
        public string AssetName { get; set; }
        public Texture2D Preview { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
