/*
 * Makes a platform whose two ends are verlet nodes that sag when actors land on it, and places the
 * platform node between them. Collision pushes the ends according to where the contact is;
 * UpdateWorldValuesFromVerlets sets local position and rotation from the ends, the same way as for
 * verlet physics actors.
 */
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;

using MeIsland.Physics;
using MeIsland.Physics.VerletIntegration;
using Microsoft.Xna.Framework;
using Bismuth.Framework;
using MeIsland.Physics.Colliders;

namespace MeIsland.Actors
{
    public class VerletPlatform : Platform
    {
        public string MinVerletName { get; set; }
        public string MaxVerletName { get; set; }

        public IVerletNode MinVerlet { get; set; }
        public IVerletNode MaxVerlet { get; set; }

        public override void Collision(CollisionInfo a, CollisionInfo b)
        {
            // The other actor's previous velocity is reversed and projected onto the contact
            // direction; its Y part, scaled by that actor's mass and GroundImpact, is split
            // between the ends by Location. Example: at Location 0.25 MinVerlet takes 75 percent
            // and MaxVerlet 25 percent. An actor with GroundImpact 0 leaves the platform still.
            var velocity = MathUtil.Projection(-b.PreviousVelocity, a.Direction);
            MinVerlet.Body.VelocityY -= (velocity * (1f - a.Location)).Y * b.Actor.Body.Mass * b.Actor.GroundImpact;
            MaxVerlet.Body.VelocityY -= (velocity * (a.Location)).Y * b.Actor.Body.Mass * b.Actor.GroundImpact;
        }

        public void UpdateWorldValuesFromVerlets()
        {
            var transformMatrix = Matrix.Invert(Parent.Transform.WorldMatrix);
            
            var diff = Polar2.CreateFromVector(MaxVerlet.Body.Position - MinVerlet.Body.Position);

            Transform.Position = Vector2.Transform((MaxVerlet.Body.Position + MinVerlet.Body.Position) * 0.5f, transformMatrix);
            Transform.Rotation = diff.Theta - Parent.Transform.WorldRotation;
        }
    }
}
