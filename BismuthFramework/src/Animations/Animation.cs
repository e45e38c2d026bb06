// Content shape (Content/Animations/*.xml, read by the generic XML reader). Times are in frames:
// a property timeline moves its property of the node named TargetName (the bound root if empty)
// from From to To during frames EndTime - Duration .. EndTime (eased if EasingFunction is set); it
// leaves the property alone before that and holds To after it. Timelines of one property run in
// list order, so list them in time order. Duration 0 is a step: To from frame EndTime on. bool and
// int values switch to To at the end of their span; ColorR/G/B/A are 0..1, Color "r g b a" 0..255.
// <Animation Fps="30" FrameCount="20" IsLooped="true">
//   <Timelines>
//     <PositionTimeline TargetName="Arm" From="0 0" To="10 0" Duration="10" EndTime="10"/>
//     <RotationTimeline TargetName="Arm" From="0" To="1.5" Duration="10" EndTime="20">
//       <EasingFunction><SineEase EasingMode="EaseInOut"/></EasingFunction>
//     </RotationTimeline>
//     <IsVisibleTimeline TargetName="Glow" To="false" EndTime="15"/>
//   </Timelines>
// </Animation>
using System;
using System.Collections.Generic;
using Bismuth.Framework.Animations.Timelines;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Animations
{
    /// <summary>
    /// Plays its timelines over FrameCount frames at Fps; it is its own root timeline.
    /// </summary>
    public class Animation : IAnimation, ICompositeTimeline
    {
        public Animation()
        {
            Fps = 30f;
            Timelines = new List<ITimeline>();
            State = AnimationState.Paused;
        }

        public float Fps { get; set; }

        public float FrameCount { get; set; }

        public float FrameTime { get; set; }

        /// <summary>
        /// A looped animation starts over at its end instead of stopping.
        /// </summary>
        public bool IsLooped { get; set; }

        public List<ITimeline> Timelines { get; set; }

        public AnimationState State { get; private set; }

        public ITimeline Timeline
        {
            get { return this; }
        }

        IList<ITimeline> ICompositeTimeline.Children
        {
            get { return Timelines; }
        }

        /// <summary>
        /// Sets each property timeline's Target: the node named TargetName under root, or root.
        /// </summary>
        public void Bind(INode root)
        {
            Bind(this, root);
        }

        private static void Bind(ICompositeTimeline composite, INode root)
        {
            for (int i = 0; i < composite.Children.Count; i++)
            {
                var propertyTimeline = composite.Children[i] as IPropertyTimeline;
                if (propertyTimeline != null)
                {
                    string name = propertyTimeline.TargetName;
                    var target = string.IsNullOrEmpty(name) || root.Name == name ? root : NodeTree.Find(root, name);
                    if (target == null)
                        throw new InvalidOperationException(string.Format("Animation target '{0}' not found under '{1}'", name, root.Name));
                    propertyTimeline.Target = target;
                }

                var childComposite = composite.Children[i] as ICompositeTimeline;
                if (childComposite != null)
                    Bind(childComposite, root);
            }
        }

        /// <summary>
        /// Plays on from FrameTime, or from the start if a stopped animation is at its end.
        /// </summary>
        public void Play()
        {
            if (State == AnimationState.Stopped && FrameTime >= FrameCount)
                FrameTime = 0f;
            State = AnimationState.Playing;
        }

        public void Stop()
        {
            State = AnimationState.Stopped;
        }

        /// <summary>
        /// Rewinds to frame 0; an animation that is not playing becomes Paused.
        /// </summary>
        public void Reset()
        {
            FrameTime = 0f;
            if (State != AnimationState.Playing)
                State = AnimationState.Paused;
        }

        /// <summary>
        /// While playing, advances FrameTime and applies the timelines there; at the end it loops or
        /// stops with the last frame applied.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // A stopped animation holds the pose at its FrameTime (callers scrub FrameTime); a paused one
            // applies nothing.
            if (State == AnimationState.Paused)
                return;

            if (State == AnimationState.Playing)
            {
                FrameTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Fps;
                if (FrameTime >= FrameCount)
                {
                    if (IsLooped && FrameCount > 0f)
                    {
                        FrameTime %= FrameCount;
                    }
                    else
                    {
                        FrameTime = FrameCount;
                        State = AnimationState.Stopped;
                    }
                }
            }

            ((ITimeline)this).Update(FrameCount > 0f ? FrameTime / FrameCount : 1f);
        }

        /// <summary>
        /// Applies the timelines at a normalized position (0 = first frame, 1 = FrameCount).
        /// </summary>
        void ITimeline.Update(float time)
        {
            float frame = time * FrameCount;
            for (int i = 0; i < Timelines.Count; i++)
                Timelines[i].Update(frame);
        }
    }
}
