/*
 * Draws a soft shadow for each physics actor in the world onto the platform it is standing on.
 * Draw walks World.PhysicsActors and hands each actor to DrawShadow. DrawShadow takes a contact
 * point offset from the actor's body and drops it vertically onto the line of the platform's
 * collider segment. It then rotates the texture to the platform's angle and fades it near the
 * segment ends and with height above the platform. DrawShadowOld builds a similar shadow by
 * perpendicular projection instead of a vertical drop.
 */
using System;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Worlds;
using MeIsland.Actors;
using Bismuth.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MeIsland.Layers
{
    public class ShadowLayer : Node, ISprite
    {
        /// <summary>
        /// Supplies the actors that Draw iterates; it must be set before Draw is called.
        /// </summary>
        public BattleWorld World { get; set; }

        /// <summary>
        /// Shadow sprite; it is drawn around its own centre, shifted by each actor's ShadowOffset.
        /// </summary>
        public Texture2D Texture { get; set; }

        public void DrawShadowOld(ISpriteBatch spriteBatch, PhysicsActor actor)
        {
            BoundingCapsule2 capsule = actor.Platform.Collider.ToBoundingCapsule();
            Vector2 platformMin = capsule.Min; 
            Vector2 platformMax = capsule.Max;
            Vector2 position = actor.Body.Position;
            Vector2 p = position - platformMin;
            Vector2 platformVector = platformMax - platformMin;
            // Projects the actor position onto the infinite platform line with t = dot(p, v) /
            // |v|², so an actor level with the middle of the segment gets t = 0.5 and lands at min
            // + 0.5·v.
            Vector2 onPlatform = platformMin + (Vector2.Dot(p,platformVector) / (platformVector.LengthSquared())) * platformVector;
            Vector2 origin = new Vector2(Texture.Width, Texture.Height) * 0.5f - actor.ShadowOffset;
            // Each edge factor reaches 1 once the actor is 50 units inside that end; 25 units from
            // the min end gives right = 0.5.
            float right = MathHelper.Clamp((position.X - platformMin.X) * 0.02f, 0.0f, 1.0f);
            float left = MathHelper.Clamp((platformMax.X - position.X) * 0.02f, 0.0f, 1.0f);
            float distance = MathHelper.Clamp(1.0f - (onPlatform.Y - position.Y) * 0.003f, 0.0f, 1.0f);
            float opacity = right * left * distance * 0.8f;
            spriteBatch.Draw(Texture, onPlatform, null, Color.White * opacity, actor.Platform.Transform.Rotation, origin, actor.ShadowScale, SpriteEffects.None, 0.0f);
        }

        public void DrawShadow(ISpriteBatch spriteBatch, PhysicsActor actor)
        {
            // Actors without a platform get no shadow, and the platform collider below is never
            // touched for them.
            if (actor.Platform == null)
            {
                return;
            }
            BoundingCapsule2 capsule = actor.Platform.Collider.ToBoundingCapsule();
            Vector2 platformMin = capsule.Min;
            Vector2 platformMax = capsule.Max;
            Vector2 platformDirection = Vector2.Normalize(platformMax - platformMin);

            // 地形の法線方向にコリジョン半径分ずらした位置を接地点の基準とする
            Vector2 skewedPlatformVec = MathUtil.Skew(platformDirection) * actor.Collider.ToBoundingCapsule().Radius;
            Vector2 onPlatformCenter = actor.Body.Position + skewedPlatformVec;
            
            Vector2 platformVector = platformMax - platformMin;
            Vector2 platformMinToContact = onPlatformCenter - platformMin;
            // Only contact points whose cross product with the platform vector is zero or negative
            // get a shadow; a positive value puts the point on the other side of the platform
            // line, and nothing is drawn.
            if (MathUtil.Cross(platformVector, platformMinToContact) > 0)
            {
                return;
            }
            
            Line2 platformLine = new Line2(platformMin, platformMax);
            // A vertical line through the contact point; intersecting it with the platform line
            // places the shadow directly above or below the contact point, at the same X.
            Line2 verticalLine = new Line2(new Vector2(onPlatformCenter.X,0), new Vector2(onPlatformCenter.X,1));
            Vector2 onPlatform = platformLine.Intersection(verticalLine);
            Vector2 origin = new Vector2(Texture.Width, Texture.Height) * 0.5f - actor.ShadowOffset;
            // Edge fades: each factor is 1 at 50 or more units from its end of the platform; 10
            // units from the max end gives left = 0.2.
            float right = MathHelper.Clamp((onPlatformCenter.X - platformMin.X) * 0.02f, 0.0f, 1.0f);
            float left = MathHelper.Clamp((platformMax.X - onPlatformCenter.X) * 0.02f, 0.0f, 1.0f);
            // Height fade: a 100-unit gap gives 1 − 0.3 = 0.7, the shadow vanishes at about 333
            // units, and a negative gap clamps to 1.
            float distance = MathHelper.Clamp(1.0f - (onPlatform.Y - onPlatformCenter.Y) * 0.003f, 0.0f, 1.0f);
            // The product of all three factors is scaled so the darkest shadow is 0.8 opaque.
            float opacity = right * left * distance * 0.8f;
            // Unlike DrawShadowOld, the scale also includes the actor's transform scale, so
            // resized actors cast resized shadows.
            spriteBatch.Draw(Texture, onPlatform, null, Color.White * opacity, actor.Platform.Transform.Rotation, origin, actor.ShadowScale * actor.Transform.Scale, SpriteEffects.None, 0.0f);
        }

        public void Draw(ISpriteBatch spriteBatch)
        {
            for (int i = 0; i < World.PhysicsActors.Count; i++)
            {
                this.DrawShadow(spriteBatch, World.PhysicsActors[i]);
            }
        }
    }
}
