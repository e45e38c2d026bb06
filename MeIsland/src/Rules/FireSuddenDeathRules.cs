/*
 * Runs fire sudden death by switching on every FireHazard node in the battle world. Activate acts
 * only once until Reset clears the flag, and both methods search the world tree again on each
 * call. Update does nothing.
 */
using System.Collections.Generic;
using Bismuth.Framework.SceneGraph;
using MeIsland.Actors;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.Rules
{
    public class FireSuddenDeathRules : ISuddenDeathRules
    {
        private readonly BattleWorld _world;
        private bool _isActive;

        public FireSuddenDeathRules(BattleWorld world)
        {
            _world = world;
        }

        public void Activate()
        {
            if (_isActive) return;
            _isActive = true;

            var fires = new List<FireHazard>();
            NodeTree.FindAll(_world, fires);
            foreach (var fire in fires)
                fire.Activate();
        }

        public void Reset()
        {
            _isActive = false;

            // Reset always resets the hazards, even if Activate was never called.
            var fires = new List<FireHazard>();
            NodeTree.FindAll(_world, fires);
            foreach (var fire in fires)
                fire.Reset();
        }

        public void Update(GameTime gameTime)
        {
        }
    }
}
