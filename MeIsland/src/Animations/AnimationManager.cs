/*
 * Drives one animation at a time, chosen by a state value of type TState. Each added state gets an
 * AnimationInfo wrapper, held both in a lookup by state and in a list for ordered iteration.
 * Changing CurrentState exits the old entry and enters the new one, and Update keeps advancing the
 * blend-outs of entries that are no longer current. Bind must run after all Add calls so that
 * every entry is bound to the scene root and the initial state is entered.
 */
using System.Collections.Generic;
using Bismuth.Framework.Animations;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Animations
{
    public class AnimationManager<TState>
    {
        private readonly EqualityComparer<TState> _equalityComparer = EqualityComparer<TState>.Default;

        private readonly Dictionary<TState, AnimationInfo> _animationLookup = new Dictionary<TState, AnimationInfo>();
        private readonly List<AnimationInfo> _animations = new List<AnimationInfo>();

        private AnimationInfo _currentInfo;
        private TState _currentState;

        public IAnimation CurrentAnimation
        {
            get { return _currentInfo == null ? null : _currentInfo.Animation; }
        }

        public TState CurrentState
        {
            get { return _currentState; }
            set
            {
                // Assigning the same state again does nothing, so Exit and Enter run only on a
                // real change.
                if (!_equalityComparer.Equals(_currentState, value))
                {
                    if (_currentInfo != null)
                        _currentInfo.Exit();

                    _currentState = value;
                    // A state with no added animation leaves _currentInfo null, so nothing is
                    // entered and CurrentAnimation returns null.
                    _animationLookup.TryGetValue(_currentState, out _currentInfo);

                    if (_currentInfo != null)
                        _currentInfo.Enter();
                }
            }
        }

        public void Add(TState state, IAnimation animation)
        {
            var animationInfo = new AnimationInfo(animation);
            // Dictionary.Add throws on a duplicate state before the list is touched.
            _animationLookup.Add(state, animationInfo);
            _animations.Add(animationInfo);
        }

        public AnimationInfo this[TState state]
        {
            get { return _animationLookup[state]; }
        }

        public void BindResetter(AnimationResetter animationResetter)
        {
            for (int i = 0; i < _animations.Count; i++)
                animationResetter.Bind(_animations[i].Animation.Timeline);
        }

        public void Bind(INode root)
        {
            for (int i = 0; i < _animations.Count; i++)
                _animations[i].Bind(root);

            // Looks up the current state again after binding; if it was never assigned, it is
            // default(TState).
            _animationLookup.TryGetValue(_currentState, out _currentInfo);

            if (_currentInfo != null)
                _currentInfo.Enter();
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < _animations.Count; i++)
                if (_animations[i] != _currentInfo)
                    if (_animations[i].BlendOut.IsBlending)
                        _animations[i].UpdateBlendOut(gameTime);

            if (_currentInfo != null)
                _currentInfo.Update(gameTime);
        }

        public void Reset()
        {
            for(int i = 0; i < _animations.Count; i++)
            {
                _animations[i].BlendIn.Timer = 0f;
                _animations[i].BlendOut.Timer = 0f;

                _animations[i].Animation.Reset();
            }
        }
    }
}
