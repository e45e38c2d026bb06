/*
 * Draws a verlet rope as a chain of stretched sprite segments, one frame per gap between
 * consecutive nodes. Initialize finds the rope generator by name under the enclosing verlet actor.
 * UpdateTeam swaps every frame's texture for the owner's body sprite texture while keeping each
 * frame's source rectangle.
 */
using System;
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.Physics.VerletIntegration;

namespace MeIsland.Actors
{
    public class TigerTailSprite : Node, ISprite, ILoadContent
    {
        /// <summary>
        /// Eight frames cover at most eight segments, so the rope may have at most nine nodes.
        /// </summary>
        private SpriteFrame[] _spriteFrames = new SpriteFrame[8];
        private RopeGenerator _ropeGenerator;

        public string RopeGeneratorName { get; set; }

        public void LoadContent(IContentManager contentManager)
        {
            _spriteFrames[0] = contentManager.Load<SpriteFrame>("SpriteSheets/Customization#TigerTailBlack", true);
            _spriteFrames[1] = contentManager.Load<SpriteFrame>("SpriteSheets/Customization#TigerTailOrange", true);
            // Slots 2 to 6 reuse the same frame objects as slots 0 and 1, alternating them; only
            // the last slot is a separate white frame.
            _spriteFrames[2] = _spriteFrames[0];
            _spriteFrames[3] = _spriteFrames[1];
            _spriteFrames[4] = _spriteFrames[0];
            _spriteFrames[5] = _spriteFrames[1];
            _spriteFrames[6] = _spriteFrames[0];
            _spriteFrames[7] = contentManager.Load<SpriteFrame>("SpriteSheets/Customization#TigerTailWhite", true);
        }

        public void Initialize()
        {
            var actor = NodeTree.FindParent<VerletBasedActor>(this);

            // Must run after the node tree is built; TigerTail calls it from its own Initialize.
            _ropeGenerator = NodeTree.Find<RopeGenerator>(actor, RopeGeneratorName);
        }

        public void UpdateTeam(Caveman owner)
        {
            for (int i = 0; i < this._spriteFrames.Length; i++)
            {
                // Because the slots share frame objects, a texture set on one slot also shows up
                // in the slots that share it.
                _spriteFrames[i].Texture = NodeTree.Find<Sprite>(owner, "Body").Texture;
            }
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            var verlets = _ropeGenerator.Verlets;

            var previous = verlets[0].Verlet;

            for (var i = 1; i < verlets.Count; i++)
            {
                var current = verlets[i].Verlet;

                // Segment i uses frame i - 1, so the first gap uses the first frame.
                SpriteFrame spriteFrame = _spriteFrames[i - 1];
                
                // The frame width less 14 is treated as one segment's natural length.
                var segmentLength = spriteFrame.Rectangle.Width - 14;

                Vector2 diff = current.Position - previous.Position;

                var rotation = (float)Math.Atan2(diff.Y, diff.X);

                // With a 54-wide frame the length is 40, so a 30 gap scales X to 0.75. Short gaps
                // are held at 0.3 so segments never collapse, and height is fixed at 0.6.
                Vector2 scale = new Vector2(diff.Length() / segmentLength, 0.6f);

                if (scale.X < 0.3f)
                    scale.X = 0.3f;

                // Drawn at the midpoint of the two nodes, rotated along the gap direction.
                spriteBatch.Draw(spriteFrame.Texture, (current.Position + previous.Position) * 0.5f, spriteFrame.Rectangle, Color.White, rotation, spriteFrame.Origin, scale, SpriteEffects.None, 0f);

                previous = current;
            }
        }
    }
}
