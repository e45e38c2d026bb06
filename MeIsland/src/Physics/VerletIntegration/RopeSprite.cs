/*
 * Draws a rope by stretching one sprite frame between each pair of neighboring rope nodes. The
 * RopeGenerator is found on the first Draw, by name under the enclosing VerletBasedActor. So
 * LoadContent must have run, and the generator's Verlets must be filled, before the first draw.
 */
using Bismuth.Framework.Content;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Actors;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics.VerletIntegration
{
    public class RopeSprite : Node, ISprite, ILoadContent
    {
        private RopeGenerator _ropeGenerator;
        private SpriteFrame _spriteFrame;

        public string RopeGeneratorName { get; set; }

        public void LoadContent(IContentManager contentManager)
        {
            _spriteFrame = contentManager.Load<SpriteFrame>("SpriteSheets/Rafts#Rope");
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            if (_ropeGenerator == null)
            {
                var actor = NodeTree.FindParent<VerletBasedActor>(this);
                _ropeGenerator = NodeTree.Find<RopeGenerator>(actor, RopeGeneratorName);
            }
            // The frame's height minus its width is the length one segment covers at scale 1.
            // Example: a 16 by 48 frame gives 32, so a 64-unit gap is drawn at a Y scale of 2.
            float segmentLength = _spriteFrame.Rectangle.Height - _spriteFrame.Rectangle.Width;
            var verlets = _ropeGenerator.Verlets;
            var verlet = verlets[0].Verlet;

            for (int i = 1; i < verlets.Count; i++)
            {
                var verlet2 = verlets[i].Verlet;
                var vector = verlet2.Position - verlet.Position;
                // Atan2 gives the link's angle, and the quarter turn lines the frame's vertical
                // axis up with the link. The sprite is centered on the link's midpoint at half
                // width.
                float rotation = (float)System.Math.Atan2(vector.Y, vector.X) + MathHelper.PiOver2;
                var scale = new Vector2(0.5f, vector.Length() / segmentLength);
                spriteBatch.Draw(_spriteFrame.Texture, (verlet2.Position + verlet.Position) * 0.5f, _spriteFrame.Rectangle, Color.White, rotation, _spriteFrame.Origin, scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                verlet = verlet2;
            }
        }
    }
}
