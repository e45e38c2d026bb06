/*
 * Lets a physics actor stand for a segment between two verlet nodes. The Write methods report the
 * segment to the physics solver as one body, the Read methods spread the solver's results back
 * onto both end nodes and re-apply them, and UpdateWorldValuesFromVerlets sets this node's local
 * position and rotation from the two ends. MinVerlet and MaxVerlet must be set before any of these
 * are called.
 */
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;

using MeIsland.Physics;
using MeIsland.Physics.VerletIntegration;
using Microsoft.Xna.Framework;
using Bismuth.Framework;

namespace MeIsland.Actors
{
    public class VerletPhysicsActor : PhysicsActor
    {
        public string MinVerletName { get; set; }
        public string MaxVerletName { get; set; }

        public IVerletNode MinVerlet { get; set; }
        public IVerletNode MaxVerlet { get; set; }

        public override void Write(PositionInfo info)
        {
            // Fixedness comes from MinVerlet alone; mass and position are the averages of both
            // ends.
            info.IsFixed = MinVerlet.IsFixed;
            info.Mass = (MinVerlet.Body.Mass + MaxVerlet.Body.Mass) * 0.5f;
            info.Position = (MinVerlet.Body.Position + MaxVerlet.Body.Position) * 0.5f;
        }

        public override void Read(PositionInfo info)
        {
            // info.Position is added to both ends, so it acts as an offset and keeps the segment's
            // length and angle.
            MinVerlet.Body.Position += info.Position;
            MaxVerlet.Body.Position += info.Position;
            MinVerlet.ApplyBody();
            MaxVerlet.ApplyBody();
        }

        public override void Write(VelocityInfo info)
        {
            // Actual energy lies in-between the rope's properties
            float mu = info.Location;
            // Weights interpolate from MinVerlet at Location 0 to MaxVerlet at 1. Example: at 0.25
            // the reported mass is 0.75 of MinVerlet's plus 0.25 of MaxVerlet's, and likewise for
            // elasticity and velocity.
            float mu1 = 1f - mu;

            info.IsFixed = false;
            info.Mass = MinVerlet.Body.Mass * mu1 + MaxVerlet.Body.Mass * mu;
            info.Elasticity = MinVerlet.Body.Elasticity * mu1 + MaxVerlet.Body.Elasticity * mu;
            info.Velocity = MinVerlet.Body.Velocity * mu1 + MaxVerlet.Body.Velocity * mu;
        }

        public override void Read(VelocityInfo info)
        {
            float mu = info.Location;
            // The velocity change is split with the same weights, so a contact at Location 0.25
            // gives MinVerlet 75 percent of it and MaxVerlet 25 percent.
            MinVerlet.Body.Velocity += info.Velocity * (1f - mu);
            MaxVerlet.Body.Velocity += info.Velocity * mu;
            MinVerlet.ApplyBody();
            MaxVerlet.ApplyBody();
        }

        public void UpdateWorldValuesFromVerlets()
        {
            // The midpoint of the two ends is moved from world space into the parent's space with
            // the inverted world matrix; the rotation is the min-to-max angle minus the parent's
            // world rotation, giving a local value.
            var transformMatrix = Matrix.Invert(Parent.Transform.WorldMatrix);

            var diff = Polar2.CreateFromVector(MaxVerlet.Body.Position - MinVerlet.Body.Position);

            Transform.Position = Vector2.Transform((MaxVerlet.Body.Position + MinVerlet.Body.Position) * 0.5f, transformMatrix);
            Transform.Rotation = diff.Theta - Parent.Transform.WorldRotation;
        }
    }
}
