/*
 * Wraps one animation with a blend-in and a blend-out that share its timeline, and these need Bind
 * first. Enter optionally resets and plays the animation, starts the blend-in and stops the
 * blend-out. Exit starts the blend-out and stops the animation. On the first Update after Enter,
 * the blend-in captures its start, the animation's current frame is applied, and the target is
 * captured. The blend-in then runs until finished, and after that the animation updates directly.
 */
using Bismuth.Framework.Animations;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Animations
{
    public class AnimationInfo
    {
        private readonly IAnimation _animation;
        private readonly BlendAnimation _blendIn = new BlendAnimation();
        private readonly BlendAnimation _blendOut = new BlendAnimation();

        public AnimationInfo(IAnimation animation)
        {
            _animation = animation;
            PlayOnEnter = true;
            ResetOnEnter = true;
        }

        public IAnimation Animation
        {
            get { return _animation; }
        }

        public BlendAnimation BlendIn
        {
            get { return _blendIn; }
        }

        public BlendAnimation BlendOut
        {
            get { return _blendOut; }
        }

        public bool PlayOnEnter { get; set; }
        public bool ResetOnEnter { get; set; }

        public void Enter()
        {
            if (ResetOnEnter)
                _animation.Reset();
            if (PlayOnEnter)
                _animation.Play();
            _blendIn.Play();
            _blendOut.Stop();
        }

        public void Exit()
        {
            _blendOut.Play();
            _animation.Stop();
        }

        /// <summary>
        /// Drives the timeline with progress as a fraction of the frame count; for example, frame
        /// time 5 in a 20-frame animation gives 0.25.
        /// </summary>
        private void ApplyAnimation()
        {
            _animation.Timeline.Update(_animation.FrameTime/_animation.FrameCount);
        }

        public void UpdateBlendOut(GameTime gameTime)
        {
            _blendOut.SetTo();
            // When a blend-out starts, the current pose is applied before SetFrom. That pose comes
            // from the unfinished blend-in, which is then stopped, or otherwise from the
            // animation's current frame.
            if (_blendOut.JustStarted)
            {
                if (_blendIn.IsBlending)
                {
                    _blendIn.Apply();
                    _blendIn.Stop();
                }
                else
                {
                    ApplyAnimation();
                }
                _blendOut.SetFrom();
            }
            _blendOut.Update(gameTime);
        }

        public void Update(GameTime gameTime)
        {
            if (_blendIn.JustStarted)
            {
                _blendIn.SetFrom();
                ApplyAnimation();
                _blendIn.SetTo();
            }
            if (_blendIn.IsBlending)
            {
                _blendIn.Update(gameTime);
            }
            else
            {
                _animation.Update(gameTime);
            }
        }

        public void Bind(INode root)
        {
            _animation.Bind(root);
            _blendIn.Bind(_animation.Timeline);
            _blendOut.Bind(_animation.Timeline);
        }
    }
}
