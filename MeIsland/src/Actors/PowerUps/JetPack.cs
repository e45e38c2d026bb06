/*
 * Jet pack thrust for its Owner Caveman, active only while the owner has HasJetPack. Each Update
 * works out from the Up input whether the pack is ignited. While ignited it burns fuel, pushes the
 * owner's vertical velocity toward a cap, and runs the emitter and a cue. When fuel runs out, it
 * takes the jet pack away from the owner.
 */
using Bismuth.Framework.Animations;
using Bismuth.Framework.Audio;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using MeIsland.Input;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors.PowerUps
{
    public class JetPack : Actor, ILoadContent
    {
        private bool _canIgnite;

        private INode _fuleBar;

        private IParticleEmitter _jetEmitter;

        private IAnimation _jetAnimation;

        private ICue _jetPackCue;

        /// <summary>
        /// Fuel runs from 1 (full) down to 0 (empty). Reset refills it.
        /// </summary>
        private float _fule = 1f;

        public Caveman Owner { get; set; }

        public bool IsIgnited { get; set; }

        public void LoadContent(IContentManager contentManager)
        {
            this._fuleBar = NodeTree.Find(this, "FuleBar");
            this._jetEmitter = NodeTree.Find<IParticleEmitter>(this, "JetEmitter");

            this._jetAnimation = contentManager.Load<IAnimation>("Animations/JetPack/JetEmitter", true);
            this._jetAnimation.Bind(this);
            this._jetAnimation.Play();
        }

        public void Reset()
        {
            this._fule = 1f;
            this.IsIgnited = false;
            this.Stop();
        }

        public override void Update(GameTime gameTime)
        {
            if (this.Owner == null) return;
            if (!this.Owner.HasJetPack) return;

            var input = this.Owner.Player.PlayerInput;

            this._jetAnimation.Update(gameTime);

            // The fuel bar scales from 50 at full down to 0 when empty.
            this._fuleBar.Transform.ScaleY = 50f*this._fule;

            if (input != null)
            {
                if (this.Owner.IsOnGround || this.Owner.IsStunned || this.Owner.IsStomping)
                {
                    // Being on the ground, stunned or stomping disarms ignition. Ignition re-arms
                    // only after Up is released while in the air, so holding Up through a jump
                    // does not ignite the pack until Up is pressed again.
                    this._canIgnite = false;
                }
                else
                {
                    if (!input.Up.IsPressed) this._canIgnite = true;
                }

                // When input is null this line is skipped and IsIgnited keeps its previous value.
                this.IsIgnited = this._fule > 0f && this._canIgnite && input.Up.IsPressed && this.Owner.ControlFactor >= 0.1f;
            }

            if (this.IsIgnited)
            {
                // Fuel burns at 0.0003 per millisecond, so a full tank of 1 lasts about 3333 ms of
                // ignition.
                this._fule -= 0.0003f*(float)gameTime.ElapsedGameTime.TotalMilliseconds;

                // VelocityY drops by 55 each ignited frame and is clamped so it never goes below
                // -260.
                this.Owner.Body.VelocityY -= 55f;
                if (this.Owner.Body.VelocityY < -260f) this.Owner.Body.VelocityY = -260f;

                this.Start();
            }
            else
            {
                this.Stop();
            }

            if (this._fule <= 0f)
            {
                this.Owner.HasJetPack = false;
                this.Stop();
            }
        }

        private void Start()
        {
            this._jetEmitter.IsEnabled = true;

            // The cue is fetched and played only once per burn. Stop releases it, so the next
            // Start gets a fresh cue.
            if (this._jetPackCue == null)
            {
                this._jetPackCue = MainGame.Instance.SoundManager.GetCue("JetPack");
                this._jetPackCue.Play();
            }
        }

        private void Stop()
        {
            this._jetEmitter.IsEnabled = false;

            if (this._jetPackCue != null)
            {
                this._jetPackCue.Stop();
                this._jetPackCue = null;
            }
        }
    }
}
