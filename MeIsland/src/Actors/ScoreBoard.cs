/*
 * A verlet-driven scoreboard. After the base Initialize has collected the verlets, it parks the
 * third verlet at (-20, -20) and looks up the blue and orange score counters by name.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class ScoreBoard : VerletBasedActor
    {
        public ScoreCounter ScoreCounterBlue { get; private set; }
        public ScoreCounter ScoreCounterOrange { get; private set; }

        public override void Initialize()
        {
            base.Initialize();

            // Move out of view to get pivot.
            Verlets[2].Transform.Position = new Vector2(-20.0f);
            // ApplyWorld is called straight after setting the position so the new position takes
            // effect. This step needs at least three verlets.
            Verlets[2].ApplyWorld();

            ScoreCounterBlue = NodeTree.Find<ScoreCounter>(this, "ScoreCounterBlue");
            ScoreCounterOrange = NodeTree.Find<ScoreCounter>(this, "ScoreCounterOrange");
        }
    }
}
