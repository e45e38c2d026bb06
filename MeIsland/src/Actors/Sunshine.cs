/*
 * Shows a looping sunshine animation for a set time: LoadContent loads and starts the animation,
 * collects the child sprites and hides the actor; Glow restarts a timer with a duration, and
 * Update keeps the actor visible only until that timer elapses. SetColor tints the sprites found
 * in LoadContent, so it has effect only after LoadContent.
 */
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace MeIsland.Actors
{
    public class Sunshine : Actor, ILoadContent
    {
        private Animation _animation;

        public virtual void LoadContent(IContentManager contentManager)
        {
            _animation = contentManager.Load<Animation>("Animations/Sunshine", true);
            _animation.Bind(this);
            _animation.Play();

            NodeTree.FindAll(this, _sprites);

            IsVisible = false;
        }

        public void SetColor(Color color)
        {
            for (int i = 0; i < _sprites.Count; i++)
                _sprites[i].Color = color;
        }

        public void Glow(int duration)
        {
            _timer.Interval = duration;
            _timer.Reset();
        }

        public override void Update(GameTime gameTime)
        {
            _timer.Tick(gameTime);
            IsVisible = !_timer.HasElapsed;

            // The animation advances only while visible, so each glow resumes it where the last
            // one left off.
            if (IsVisible)
                _animation.Update(gameTime);
        }

        private Timer _timer = new Timer(0, false);
        private List<Sprite> _sprites = new List<Sprite>();
    }
}
