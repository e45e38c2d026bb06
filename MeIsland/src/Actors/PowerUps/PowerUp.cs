/*
 * A pickup that flies from where it spawned to a target Caveman and then grants a bonus.
 * LoadContent loads the animation, collects its PositionTimelines and loads the sprite frames.
 * Setup must run after Transform.Position, World and Index are set; it offsets the timelines and
 * picks the sprite. Each Update aims the second timeline at the target's current position. When
 * the animation stops, it plays the pickup effects, applies the bonus on the server and removes
 * itself from World.
 */
using System.Collections.Generic;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Animations.Timelines;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors.PowerUps
{
    public class PowerUp : Actor, ILoadContent
    {
        /// <summary>
        /// Setup and Update index entries [0] and [1], so the animation must contain at least two
        /// PositionTimelines in the order this search finds them.
        /// </summary>
        private readonly List<PositionTimeline> _positionTimelines = new List<PositionTimeline>(2);
        private readonly Sprite _sprite = new Sprite();
        private readonly ParticleEmitter _emitter = new ParticleEmitter();

        private IAnimation _animation;
        private SpriteFrame[] _frames;
        private ParticleLayer _powerUpSpawnLayer;
        
        public BattleWorld World { get; set; }

        public Caveman Target { get; set; }

        public int Index { get; set; }

        public PowerUp()
        {
            Name = "Root";
            this.Children.Add(this._sprite);

            // While the pickup is flying, the emitter trails particles at a rate of 10.
            this._emitter.EmitRate = 10f;
        }

        public virtual void LoadContent(IContentManager contentManager)
        {
            this._animation = contentManager.Load<IAnimation>("Animations/PowerUp", true);
            this._animation.Bind(this);
            this._animation.Play();

            this.FindPositionTimeline(this._animation.Timeline);

            this._frames = contentManager.Load<SpriteFrame[]>("SpriteSheets/PowerUps");
        }

        /// <summary>
        /// The search is depth-first. A timeline is tested both as a position timeline and as a
        /// composite, so nested position timelines are collected in pre-order.
        /// </summary>
        public void FindPositionTimeline(ITimeline timeline)
        {
            var positionTimeline = timeline as PositionTimeline;
            if (positionTimeline != null)
            {
                this._positionTimelines.Add(positionTimeline);
            }

            var compositeTimeline = timeline as ICompositeTimeline;
            if (compositeTimeline != null)
            {
                for (var i = 0; i < compositeTimeline.Children.Count; i++)
                {
                    FindPositionTimeline(compositeTimeline.Children[i]);
                }
            }
        }

        public void Setup()
        {
            // The first timeline is moved by the spawn position at both ends. The second moves
            // only its start, because Update overwrites its end every frame.
            this._positionTimelines[0].From += Transform.Position;
            this._positionTimelines[0].To += Transform.Position;

            this._positionTimelines[1].From += Transform.Position;

            this._emitter.ParticleLayer = NodeTree.Find<ParticleLayer>(World, "PowerUpLayer");
            this._powerUpSpawnLayer = NodeTree.Find<ParticleLayer>(World, "PowerUpSpawnLayer");

            // Index picks both the sprite frame and, later, the bonus. Bonuses are defined for 0
            // through 5 only.
            var frame = this._frames[Index];
            this._sprite.Transform.Scale = 0.4f;
            this._sprite.Texture = frame.Texture;
            this._sprite.Rectangle = frame.Rectangle;
            this._sprite.Origin = frame.Origin;
        }

        public override void Update(GameTime gameTime)
        {
            this._positionTimelines[1].To = Target.Body.Position;
            this._animation.Update(gameTime);

            this._emitter.Transform.Position = Transform.Position;
            this._emitter.Update(gameTime);

            // Until the animation has stopped, only the flight is updated.
            if (this._animation.State != AnimationState.Stopped) return;

            Target.Squeeze(300);
            
            // The emitter switches to the spawn layer for the final burst.
            this._emitter.ParticleLayer = this._powerUpSpawnLayer;
            this._emitter.Emit();

            MainGame.Instance.SoundManager.PlayCue("PowerUp");

            // Only the server grants the bonus. Clients still play the squeeze, burst and sound.
            if (Target.NetworkGame.IsServer)
            {
                switch (Index)
                {
                    case 0:
                        Target.HasHelmet = true;
                        break;
                    case 1:
                        Target.WeaponIndex = 3;
                        break;
                    case 2:
                        Target.HasSwimRing = true;
                        break;
                    case 3:
                        Target.HasShoes = true;
                        break;
                    case 4:
                        Target.WeaponIndex = 4;
                        break;
                    case 5:
                        Target.HasJetPack = true;
                        // The jet pack is refilled and disarmed each time it is granted.
                        Target.JetPack.Reset();
                        break;
                }
            }

            World.Remove(this);
        }
    }
}
