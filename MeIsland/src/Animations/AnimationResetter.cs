/*
 * Records the starting values of the node properties that a timeline tree animates, and can later
 * write them back. Bind walks a timeline recursively and makes one resetter for each supported
 * property timeline. Resetters are keyed on target node and resetter type, so binding the same
 * timelines again adds nothing. Store snapshots the current values of all resetters and Reset
 * restores them, so Store has to follow binding and come before Reset for the restore to mean
 * anything.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework.Animations.Timelines;
using Microsoft.Xna.Framework;

namespace MeIsland.Animations
{
    public class AnimationResetter
    {
        /// <summary>
        /// The initial capacity of 64 only sizes the list; it grows past that as needed.
        /// </summary>
        private readonly List<IPropertyResetter> _propertyResetters = new List<IPropertyResetter>(64);

        public void Store()
        {
            for (int i = 0; i < _propertyResetters.Count; i++)
                _propertyResetters[i].Store();
        }

        public void Reset()
        {
            for (int i = 0; i < _propertyResetters.Count; i++)
                _propertyResetters[i].Reset();
        }

        public void Bind(ITimeline timeline)
        {
            // A timeline may be both a property timeline and a composite; the two checks are
            // independent, so both branches can run.
            var propertyTimeline = timeline as IPropertyTimeline;
            if (propertyTimeline != null)
            {
                var resetter = Create(propertyTimeline);
                resetter.Target = propertyTimeline.Target;

                // The resetter is built before the duplicate check and dropped if one with the
                // same target and type already exists, so the first binding wins.
                if (!Contains(resetter))
                    _propertyResetters.Add(resetter);
            }

            var compositeTimeline = timeline as ICompositeTimeline;
            if (compositeTimeline != null)
            {
                for (int i = 0; i < compositeTimeline.Children.Count; i++)
                    Bind(compositeTimeline.Children[i]);
            }
        }

        private bool Contains(IPropertyResetter propertyResetter)
        {
            for (int i = 0; i < _propertyResetters.Count; i++)
                if (_propertyResetters[i].Target == propertyResetter.Target && _propertyResetters[i].GetType() == propertyResetter.GetType())
                    return true;

            return false;
        }

        /// <summary>
        /// Maps each supported timeline type to the resetter for the same property. An unsupported
        /// property timeline throws, which stops the Bind walk at that point.
        /// </summary>
        private IPropertyResetter Create(IPropertyTimeline timeline)
        {
            if (timeline is PositionTimeline)
                return new PositionResetter();

            if (timeline is PositionXTimeline)
                return new PositionXResetter();

            if (timeline is PositionYTimeline)
                return new PositionYResetter();

            if (timeline is RotationTimeline)
                return new RotationResetter();

            if (timeline is ScaleTimeline)
                return new ScaleResetter();

            if (timeline is ScaleXTimeline)
                return new ScaleXResetter();

            if (timeline is ScaleYTimeline)
                return new ScaleYResetter();

            if (timeline is FlipXTimeline)
                return new FlipXResetter();

            if (timeline is FlipYTimeline)
                return new FlipYResetter();

            if (timeline is OpacityTimeline)
                return new OpacityResetter();

            if (timeline is IsVisibleTimeline)
                return new IsVisibleResetter();

            if (timeline is ZIndexTimeline)
                return new ZIndexResetter();

            if (timeline is ColorTimeline)
                return new ColorResetter();

            if (timeline is ColorRTimeline)
                return new ColorRResetter();

            if (timeline is ColorGTimeline)
                return new ColorGResetter();

            if (timeline is ColorBTimeline)
                return new ColorBResetter();

            if (timeline is ColorATimeline)
                return new ColorAResetter();

            throw new NotSupportedException(string.Format("Timeline of type '{0}' is not supported", timeline.GetType()));
        }
    }
}
