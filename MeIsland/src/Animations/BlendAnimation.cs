/*
 * Blends a set of node properties from captured start values to captured end values over a fixed
 * time. Bind walks a timeline tree and, for each supported property timeline, creates a private
 * copy of the same timeline type aimed at the same node, with duration one and the shared easing
 * function. SetFrom and SetTo read the nodes' current property values into each copy's start and
 * end. Play starts a millisecond countdown from Duration, and each Update shrinks the timer and
 * applies the blend. BlendTimeline pairs one such timeline with a selector that reads its property
 * from the node.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Animations.EasingFunctions;
using Bismuth.Framework.Animations.Timelines;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;

namespace MeIsland.Animations
{
    public class BlendAnimation
    {
        /// <summary>
        /// Holds one blend timeline per distinct pair of target node and timeline type.
        /// </summary>
        private readonly List<IBlendTimeline> _blendTimelines = new List<IBlendTimeline>(64);

        public BlendAnimation()
        {
            EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut };
            // Duration and Timer are in milliseconds, since Update subtracts
            // ElapsedGameTime.TotalMilliseconds.
            Duration = 150f;
        }

        public IEasingFunction EasingFunction { get; set; }

        public float Duration { get; set; }

        public float Timer { get; set; }

        public bool IsBlending
        {
            get { return Timer > 0f; }
        }

        public bool JustStarted
        {
            // True while the timer still equals Duration, as right after Play and before any time
            // has been subtracted.
            get { return Timer == Duration && Duration > 0f; }
        }

        public void Play()
        {
            Timer = Duration;
        }

        public void Stop()
        {
            Timer = 0f;
        }

        public void Update(GameTime gameTime)
        {
            Timer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Clamping at zero keeps the progress passed by Apply from going past 1 on a long
            // frame.
            if (Timer < 0f)
                Timer = 0f;

            Apply();
        }

        public void Apply()
        {
            // Converts the countdown into progress from 0 to 1: with Duration 150, Timer 150 gives
            // 0, Timer 75 gives 0.5 and Timer 0 gives 1.
            UpdateTarget(1f - Timer / Duration);
        }

        public void UpdateTarget(float normalizedTime)
        {
            for (int i = 0; i < _blendTimelines.Count; i++)
                _blendTimelines[i].Timeline.Update(normalizedTime);
        }

        public void SetFrom()
        {
            for (int i = 0; i < _blendTimelines.Count; i++)
                _blendTimelines[i].SetFrom();
        }

        public void SetTo()
        {
            for (int i = 0; i < _blendTimelines.Count; i++)
                _blendTimelines[i].SetTo();
        }

        public void Bind(ITimeline timeline)
        {
            var propertyTimeline = timeline as IPropertyTimeline;
            if (propertyTimeline != null)
            {
                var blendTimeline = Create(propertyTimeline);
                blendTimeline.Timeline.Target = propertyTimeline.Target;
                // The easing object is assigned by reference at bind time, so replacing
                // EasingFunction afterwards does not reach timelines already bound.
                blendTimeline.Timeline.EasingFunction = EasingFunction;
                // Duration and EndTime of 1 match the 0-to-1 progress that Apply passes to each
                // timeline's Update.
                blendTimeline.Timeline.Duration = 1f;
                blendTimeline.Timeline.EndTime = 1f;

                // The first timeline bound for a given node and type is kept, and later ones are
                // dropped.
                if (!Contains(blendTimeline))
                    _blendTimelines.Add(blendTimeline);
            }

            var compositeTimeline = timeline as ICompositeTimeline;
            if (compositeTimeline != null)
            {
                for (int i = 0; i < compositeTimeline.Children.Count; i++)
                    Bind(compositeTimeline.Children[i]);
            }
        }

        private bool Contains(IBlendTimeline blendTimeline)
        {
            for (int i = 0; i < _blendTimelines.Count; i++)
                if (_blendTimelines[i].Timeline.Target == blendTimeline.Timeline.Target && _blendTimelines[i].Timeline.GetType() == blendTimeline.Timeline.GetType())
                    return true;

            return false;
        }

        /// <summary>
        /// Each selector reads the live value that SetFrom and SetTo copy into the timeline. The
        /// colour selectors fall back to black or 0 for nodes that are not sprites. The channel
        /// selectors use ToVector4, so their values run from 0 to 1 rather than 0 to 255.
        /// </summary>
        private IBlendTimeline Create(IPropertyTimeline timeline)
        {
            if (timeline is PositionTimeline)
                return new BlendTimeline<PositionTimeline, Vector2>(n => n.Transform.Position);

            if (timeline is PositionXTimeline)
                return new BlendTimeline<PositionXTimeline, float>(n => n.Transform.Position.X);

            if (timeline is PositionYTimeline)
                return new BlendTimeline<PositionYTimeline, float>(n => n.Transform.Position.Y);

            if (timeline is RotationTimeline)
                return new BlendTimeline<RotationTimeline, float>(n => n.Transform.Rotation);

            if (timeline is ScaleTimeline)
                return new BlendTimeline<ScaleTimeline, float>(n => n.Transform.Scale);

            if (timeline is ScaleXTimeline)
                return new BlendTimeline<ScaleXTimeline, float>(n => n.Transform.ScaleX);

            if (timeline is ScaleYTimeline)
                return new BlendTimeline<ScaleYTimeline, float>(n => n.Transform.ScaleY);

            if (timeline is FlipXTimeline)
                return new BlendTimeline<FlipXTimeline, bool>(n => n.Transform.FlipX);

            if (timeline is FlipYTimeline)
                return new BlendTimeline<FlipYTimeline, bool>(n => n.Transform.FlipY);

            if (timeline is OpacityTimeline)
                return new BlendTimeline<OpacityTimeline, float>(n => n.Transform.Opacity);

            if (timeline is IsVisibleTimeline)
                return new BlendTimeline<IsVisibleTimeline, bool>(n => n.IsVisible);

            if (timeline is ZIndexTimeline)
                return new BlendTimeline<ZIndexTimeline, int>(n => n.ZIndex);

            if (timeline is ColorTimeline)
                return new BlendTimeline<ColorTimeline, Color>(n => n is Sprite ? ((Sprite)n).Color : Color.Black);

            if (timeline is ColorRTimeline)
                return new BlendTimeline<ColorRTimeline, float>(n => n is Sprite ? ((Sprite)n).Color.ToVector4().X : 0f);

            if (timeline is ColorGTimeline)
                return new BlendTimeline<ColorGTimeline, float>(n => n is Sprite ? ((Sprite)n).Color.ToVector4().Y : 0f);

            if (timeline is ColorBTimeline)
                return new BlendTimeline<ColorBTimeline, float>(n => n is Sprite ? ((Sprite)n).Color.ToVector4().Z : 0f);

            if (timeline is ColorATimeline)
                return new BlendTimeline<ColorATimeline, float>(n => n is Sprite ? ((Sprite)n).Color.ToVector4().W : 0f);

            throw new NotSupportedException(string.Format("Timeline of type '{0}' is not supported", timeline.GetType()));
        }
    }

    /// <summary>
    /// Owns a fresh timeline of the given type, which the new() constraint lets it create, and
    /// fills From or To by calling the selector on that timeline's Target.
    /// </summary>
    public class BlendTimeline<TPropertyTimeline, TValue> : IBlendTimeline where TPropertyTimeline : PropertyTimeline<TValue>, new()
    {
        private readonly Func<INode, TValue> _propertySelector;
        private readonly TPropertyTimeline _timeline = new TPropertyTimeline();

        public BlendTimeline(Func<INode, TValue> propertySelector)
        {
            _propertySelector = propertySelector;
        }

        public IPropertyTimeline Timeline
        {
            get { return _timeline; }
        }

        public void SetFrom()
        {
            _timeline.From = _propertySelector(_timeline.Target);
        }

        public void SetTo()
        {
            _timeline.To = _propertySelector(_timeline.Target);
        }
    }
}
