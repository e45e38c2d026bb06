/*
 * Caveman is a networked player actor. It turns PlayerInput into velocity changes, picks movement
 * limits by ground, swim zone or air and by a recovering control factor, and chooses an animation
 * state each frame. It reacts to changes in stun, landing and equipment by comparing each flag
 * with its value from the previous frame. LoadContent must run before Update, because Update and
 * the change handlers use the textures and the named child nodes it looks up without null checks.
 * Stun is set and cleared only on the server. WriteUpdate and ReadUpdate pass state in one fixed
 * order, and some fields are present only when flags sent earlier in the same message allow them.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Actors.PowerUps;
using MeIsland.Actors.Weapons;
using MeIsland.Actors.Zones;
using MeIsland.Animations;
using MeIsland.Helpers;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Physics;
using MeIsland.Physics.Colliders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Actors
{
	public class Caveman : NetworkActor
	{
		/// <summary>
		/// Indexed by Team (0 to 2); SetTeam swaps the texture for the current entry with the
		/// texture for the new one.
		/// </summary>
		private readonly Texture2D[] _teamTextures = new Texture2D[3];

		private readonly List<IWeapon> _weapons = new List<IWeapon>();
		/// <summary>
		/// Once 4000 ms pass after SetHitBy, Update hands LastHitByPlayerId back to OwnerId.
		/// </summary>
		private Timer _stunTimer = new Timer(1500, false);
		private Timer _hitByTimer = new Timer(4000, false);
		/// <summary>
		/// Drives the squash-and-stretch scale in Update. Squeeze sets its length.
		/// </summary>
		private Timer _squeezeTimer = new Timer(300, false);
		/// <summary>
		/// For 200 ms after Jump, holding jump turns gravity off, so holding the button gives a
		/// higher jump.
		/// </summary>
		private Timer _softJumpTimer = new Timer(200, false);
		/// <summary>
		/// A stomp can start only after 300 ms have passed since the last Jump.
		/// </summary>
		private Timer _canStompTimer = new Timer(300, false);
		/// <summary>
		/// Weapon input is ignored until this elapses. AttackCooldown sets its length.
		/// </summary>
		private Timer _canAttackTimer = new Timer(300, false);
		private INode _shoeBack;
		private INode _shoeFront;
		private INode _squeezeNode;
		private ParticleEmitter _waterSplashEmitter;
		private ParticleEmitter _stompHeadEmitter;
		private ParticleEmitter _stunEmitter;
		private ParticleEmitter _grassEmitter;
		private ParticleEmitter _destroyEmitter;

		/// <summary>
		/// A 1-based index into _weapons. 0, or any value above the weapon count, means no weapon.
		/// </summary>
		private int _weaponIndex;

		/// <summary>
		/// These hold last frame's values so the Update* handlers act only on a change, not every
		/// frame.
		/// </summary>
		private bool _prevIsOnGround;
		private bool _prevIsStunned;
		private bool _prevHasHelmet;
		private bool _prevHasSwimRing;
		private bool _prevHasJetPack;
		private bool _prevHasShoes;
		private readonly CustomizationCollection _customizations;

		public Caveman()
		{
			ZoomBox = new BoundingBox2(-250, 250);

			Body.Elasticity = 0f;
			Bounciness = 0f;
			GroundImpact = 0.5f;
			AirEnvironment = new EnvironmentInfo { Damping = 0.999f, MaxVelocity = 1500 };
			GroundEnvironment = new EnvironmentInfo { Damping = 0.95f, MaxVelocity = 1500 };
			WaterEnvironment = new EnvironmentInfo { Damping = 0.8f, MaxVelocity = 1000 };
			HitMovement = new MovementInfo { Acceleration = 0, MaxSpeed = 200 };
			AirMovement = new MovementInfo { Acceleration = 25, MaxSpeed = 200 };
			GroundMovement = new MovementInfo { Acceleration = 60, MaxSpeed = 225 };
			WaterMovement = new MovementInfo { Acceleration = 15, MaxSpeed = 150 };
			CurrentMovement = GroundMovement;
			JumpStrength = 600;
			ShadowOffset = new Vector2(10, 2);
			ShadowScale = 0.5f;
			ControlFactor = 1f;
			UpdateFrequency = 0;

			// Starting at the full interval gives cos(0) = 1 in Update's squeeze formula, so
			// ScaleY is 1.0 and no squeeze plays at spawn.
			_squeezeTimer.ElapsedTime = 300;

			_customizations = new CustomizationCollection(this);
		}

		public NetworkPlayer Player { get; set; }

		public RunDirection RunDirection { get; set; }

		public MovementInfo HitMovement { get; set; }
		public MovementInfo AirMovement { get; set; }
		public MovementInfo GroundMovement { get; set; }
		public MovementInfo WaterMovement { get; set; }
		public MovementInfo CurrentMovement { get; set; }

		public float JumpStrength { get; set; }

		public bool IsRunning { get; set; }
		public bool IsStunned { get; set; }
		public bool IsStomping { get; set; }
		public bool IsPanicking { get; set; }
		public bool IsDrowning { get; set; }
		public bool IsSwimming { get; set; }
		public bool CanJump { get; set; }
		public bool CanStomp { get; set; }
		/// <summary>
		/// Ranges 0 to 1. Below 1, ApplyMovement blends toward HitMovement. Jump needs at least 0.1
		/// and stomp needs exactly 1.
		/// </summary>
		public float ControlFactor { get; set; }
		/// <summary>
		/// Ground velocity is multiplied by this each frame. Steering input sets it to 1, and
		/// Update lets it decay toward 0.
		/// </summary>
		public float IdleFactor { get; set; }

		public byte Team { get; private set; }
		public bool HasHelmet { get; set; }
		public bool HasShoes { get; set; }
		public bool HasSwimRing { get; set; }
		public bool HasJetPack { get; set; }

		public bool IgnoreInput { get; set; }

		public byte LastHitByPlayerId { get; private set; }

		public IWeapon Weapon { get; private set; }

		/// <summary>
		/// The setter calls ChangeWeapon only when the value changes, so repeated network updates
		/// with the same index keep the current weapon.
		/// </summary>
		public int WeaponIndex
		{
			get { return _weaponIndex; }
			set
			{
				if (_weaponIndex != value)
				{
					_weaponIndex = value;
					ChangeWeapon();
				}
			}
		}

		/// <summary>
		/// Resets and removes the old weapon, then resets and adds the new one. Example: index 1
		/// gives _weapons[0]; index 0 or 5 with three weapons gives null.
		/// </summary>
		private void ChangeWeapon()
		{
			if (Weapon != null)
			{
				Weapon.Reset();
				Weapon.Remove();
			}
			Weapon = _weaponIndex > 0 && _weaponIndex <= _weapons.Count ? _weapons[_weaponIndex - 1] : null;
			if (Weapon != null)
			{
				Weapon.Reset();
				Weapon.Add();
			}
		}

		public AnimationResetter AnimationResetter { get; private set; }

		public AnimationManager<MovementState> MovementAnimations { get; private set; }

		public Sunshine Sunshine { get; private set; }
		public INode Helmet { get; set; }
		public SwimRing SwimRing { get; set; }
		public JetPack JetPack { get; set; }
		public ParticleEmitter ImpactEmitter { get; private set; }
		public ParticleEmitter PointEmitter { get; private set; }
		public ParticleEmitter HitEmitter { get; private set; }
		public ParticleEmitter SplintersEmitter { get; private set; }
		public CustomizationCollection Customizations
		{
			get { return _customizations; }
		}
		
		/// <summary>
		/// Restarting the timer keeps this player credited for the next 4000 ms.
		/// </summary>
		public void SetHitBy(byte playerId)
		{
			_hitByTimer.Reset();
			LastHitByPlayerId = playerId;
		}

		/// <summary>
		/// Values above 2 are ignored because only three textures exist. Team starts at 0, so the
		/// first change replaces the default "Textures/Caveman" texture.
		/// </summary>
		public void SetTeam(byte team)
		{
			if (team > 2)
			{
				return;
			}
			if (Team != team)
			{
				SpriteTreeHelper.ReplaceTexture(this, _teamTextures[Team], _teamTextures[team]);
				Team = team;
			}
		}

		public override void LoadContent(IContentManager contentManager)
		{
			base.LoadContent(contentManager);

			_teamTextures[0] = contentManager.Load<Texture2D>("Textures/Caveman");
			_teamTextures[1] = contentManager.Load<Texture2D>("Textures/CavemanBlue");
			_teamTextures[2] = contentManager.Load<Texture2D>("Textures/CavemanOrange");

			// The order matters here. Weapons are bound and the first one attached before
			// AnimationResetter.Store, so the stored state already includes the attached weapon.
			AnimationResetter = new AnimationResetter();
			MovementAnimations = new AnimationManager<MovementState>();
			MovementAnimations.Add(MovementState.Idle, contentManager.Load<Animation>("Animations/Caveman/Idle", true));
			MovementAnimations.Add(MovementState.Run, contentManager.Load<Animation>("Animations/Caveman/Run", true));
			MovementAnimations.Add(MovementState.Jump, contentManager.Load<Animation>("Animations/Caveman/Jump", true));
			MovementAnimations.Add(MovementState.Stunned, contentManager.Load<Animation>("Animations/Caveman/Stunned", true));
			MovementAnimations.Add(MovementState.Drowning, contentManager.Load<Animation>("Animations/Caveman/Drowning", true));
			MovementAnimations.Add(MovementState.Stomp, contentManager.Load<Animation>("Animations/Caveman/Stomp", true));
			MovementAnimations.Add(MovementState.Panic, contentManager.Load<Animation>("Animations/Caveman/Panic", true));
			MovementAnimations.Add(MovementState.Swimming, contentManager.Load<Animation>("Animations/Caveman/Swimming", true));
			MovementAnimations.Bind(this);
			MovementAnimations[MovementState.Jump].BlendOut.Duration = 50f;
			MovementAnimations[MovementState.Stomp].BlendIn.Duration = 200f;
			MovementAnimations.BindResetter(AnimationResetter);

			NodeTree.FindAll(this, _weapons);
			foreach (IWeapon weapon in _weapons)
			{
				weapon.Bind(this);
			}
			// Writing the field and calling ChangeWeapon directly attaches the first weapon, with
			// no equality check.
			_weaponIndex = 1;
			ChangeWeapon();
			
			AnimationResetter.Store();
			Sunshine = NodeTree.Find<Sunshine>(this, "Sunshine_Ref");
			Sunshine.IsVisible = false;
			Sunshine.Transform.ScaleX = 1.5f;
			Sunshine.Transform.ScaleY = 2;

			_shoeBack = NodeTree.Find(this, "ShoeBack");
			_shoeFront = NodeTree.Find(this, "ShoeFront");
			_waterSplashEmitter = NodeTree.Find<ParticleEmitter>(this, "WaterSplashEmitter");
			_stunEmitter = NodeTree.Find<ParticleEmitter>(this, "StunEmitter");
			HitEmitter = NodeTree.Find<ParticleEmitter>(this, "HitEmitter");
			_stompHeadEmitter = NodeTree.Find<ParticleEmitter>(this, "StompHeadEmitter");
			_grassEmitter = NodeTree.Find<ParticleEmitter>(this, "GrassEmitter");
			_destroyEmitter = NodeTree.Find<ParticleEmitter>(this, "DestroyEmitter");
			ImpactEmitter = NodeTree.Find<ParticleEmitter>(this, "ImpactEmitter");
			PointEmitter = NodeTree.Find<ParticleEmitter>(this, "PointEmitter");
			SplintersEmitter = NodeTree.Find<ParticleEmitter>(this, "SplintersEmitter");
			Helmet = NodeTree.Find(this, "Helmet");
			SwimRing = NodeTree.Find<SwimRing>(this, "SwimRing_Ref");
			SwimRing.Owner = this;
			JetPack = NodeTree.Find<JetPack>(this, "JetPack_Ref");
			JetPack.Owner = this;
			_squeezeNode = NodeTree.Find(this, "Squeeze1");
		}

		/// <summary>
		/// IgnoreGravity and IsRunning are cleared on every call, so they stay true only while
		/// input keeps setting them. Weapon input runs before the stun check, so it is handled even
		/// while stunned or while input is ignored.
		/// </summary>
		public void UpdateInput(PlayerInput input)
		{
			if (_canAttackTimer.HasElapsed && Weapon != null)
			{
				Weapon.UpdateInput(input);
			}

			Body.IgnoreGravity = false;
			IsRunning = false;

			// CanJump comes back only once jump is released, so holding the button does not repeat
			// jumps.
			if (!input.Jump.IsPressed)
			{
				CanJump = true;
			}

			if (IgnoreInput || IsStunned)
			{
				return;
			}

			var movedir = new Vector2(1, 0);

			if (IsOnGround)
			{
				IsRunning = input.Left.IsPressed || input.Right.IsPressed;
				IsStomping = false;
				// On a platform, steering follows the platform's slope, running from capsule Min
				// to Max. In the air movedir stays (1, 0).
				BoundingCapsule2 bc = Platform.Collider.ToBoundingCapsule();
				movedir = Vector2.Normalize(bc.Max - bc.Min);
				
				if (input.Jump.IsPressed && CanJump && ControlFactor >= 0.1f)
				{
					Jump();
				}
			}
			else
			{
				if (input.Jump.IsPressed && !_softJumpTimer.HasElapsed)
				{
					Body.IgnoreGravity = true;
				}

				// A stomp needs a fresh jump press, a jump since the last stomp, 300 ms since that
				// jump, and full control.
				if (input.Stomp.IsPressed && CanJump && CanStomp && _canStompTimer.HasElapsed && ControlFactor >= 1f)
				{
					CanStomp = false;
					CanJump = false;
					IsStomping = true;
				}
			}

			if (input.Left.IsPressed)
			{
				// Only the X velocity is checked against MaxSpeed, so the last push can overshoot.
				// Example: on flat ground with X at 200, one push of 60 gives 260, which is above
				// 225.
				if (Body.Velocity.X > -CurrentMovement.MaxSpeed)
				{
					Body.Velocity -= movedir * CurrentMovement.Acceleration;
				}
				RunDirection = RunDirection.Left;
				IdleFactor = 1;
			}
			else if (input.Right.IsPressed)
			{
				if (Body.Velocity.X < CurrentMovement.MaxSpeed)
				{
					Body.Velocity += movedir * CurrentMovement.Acceleration;
				}
				RunDirection = RunDirection.Right;
				IdleFactor = 1;
			}
		}
		
		/// <summary>
		/// Negative Y is up here. Subtracting JumpStrength (600, or 700 with shoes) launches the
		/// caveman, and the soft-jump and stomp timers start together.
		/// </summary>
		public void Jump()
		{
			MainGame.Instance.SoundManager.PlayCue("jump");
			Body.VelocityY -= JumpStrength;
			IsOnGround = false;
			CanJump = false;
			CanStomp = true;
			_softJumpTimer.Reset();
			_canStompTimer.Reset();
		}

		/// <summary>
		/// The steps run in this order: visibility, timers, squeeze scale, hit-credit expiry,
		/// control recovery, movement choice, idle damping, stun expiry, animation state, change
		/// handlers, then base.Update.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			Helmet.IsVisible = HasHelmet;
			SwimRing.IsVisible = HasSwimRing;
			JetPack.IsVisible = HasJetPack;
			Customizations.HasHelmet = HasHelmet;

			_squeezeTimer.Tick(gameTime);
			_softJumpTimer.Tick(gameTime);
			_canStompTimer.Tick(gameTime);
			_canAttackTimer.Tick(gameTime);
			// Examples for a 300 ms squeeze: at 0 ms, cos(π) = −1 gives ScaleY 0.6 and ScaleX 1.4.
			// At 150 ms the values are 0.8 and 1.2. At 300 ms both are back to 1.
			_squeezeNode.Transform.ScaleY = 0.8f + 0.2f * (float)Math.Cos(Math.PI * (1 - (_squeezeTimer.ElapsedTime / _squeezeTimer.Interval)));
			_squeezeNode.Transform.ScaleX = 1f + (1 - _squeezeNode.Transform.ScaleY);
			
			if (_hitByTimer.Tick(gameTime))
			{
				LastHitByPlayerId = OwnerId;
			}

			// Control recovers at 0.0008 per ms, so going from 0 back to full takes 1250 ms.
			if (ControlFactor < 1) ControlFactor += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0008f;
			else ControlFactor = 1;

			ApplyMovement();
			// IdleFactor decays at the same rate. Damping acts only on the ground, so air momentum
			// is kept.
			if (IdleFactor > 0) IdleFactor -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0008f;
			else IdleFactor = 0f;
			if (IsOnGround) Body.Velocity *= IdleFactor;

			// Only the server clears stun when the timer runs out. Clients receive IsStunned
			// through ReadUpdate.
			if (_stunTimer.Tick(gameTime) && NetworkGame.IsServer)
			{
				IsStunned = false;
			}

			// Update animation
			MovementState state = MovementState.Idle;
			if (IsPanicking)
			{
				state = MovementState.Panic;
			}
			else if (IsRunning)
			{
				state = MovementState.Run;
			}
			else if (IsOnGround)
			{
				state = MovementState.Idle;
			}
			else
			{
				state = MovementState.Jump;
			}

			// Each later check overrides the one before, so the priority runs Drowning, then
			// Stunned, Swimming, Stomp, and finally Panic/Run/Idle/Jump.
			if (IsStomping)
			{
				// A stomp adds 50 downward per frame until VelocityY reaches about 800.
				if (Body.VelocityY < 800) Body.VelocityY += 50;

				state = MovementState.Stomp;
			}

			if (IsSwimming)
			{
				state = MovementState.Swimming;
			}

			if (IsStunned)
			{
				state = MovementState.Stunned;
			}

			// The caveman drowns in a WaterZone unless a worn swim ring is in a swim zone.
			// Drowning interrupts the weapon on every frame and cancels any stomp.
			IsDrowning = this.IsOverlappingZone<WaterZone>() && (!HasSwimRing || !SwimRing.IsInSwimZone);
			if (IsDrowning)
			{
				if (Weapon != null)
				{
					Weapon.Interrupt();
				}
				state = MovementState.Drowning;
				IsStomping = false;
			}

			Transform.FlipX = RunDirection == RunDirection.Left;
			// The shadow offset is mirrored to match the facing direction.
			ShadowOffset.X = Transform.FlipX ? -10 : 10;

			// The resetter restores the stored state before the new state is set and animated.
			AnimationResetter.Reset();
			MovementAnimations.CurrentState = state;
			MovementAnimations.Update(gameTime);

			// These run after the animation update, and on clients they also react to flags
			// received from the network.
			UpdateIsOnGround();
			UpdateIsStunned();
			UpdateHasHelmet();
			UpdateHasSwimRing();
			UpdateHasJetPack();
			UpdateHasShoes();

			base.Update(gameTime);
		}

		/// <summary>
		/// Plays the landing sound and grass particles only on the frame the caveman touches down.
		/// </summary>
		private void UpdateIsOnGround()
		{
			if (!_prevIsOnGround && IsOnGround)
			{
				MainGame.Instance.SoundManager.PlayCue("land");
				_grassEmitter.Emit();
			}
			_prevIsOnGround = IsOnGround;
		}

		/// <summary>
		/// On the frame stun begins, this interrupts the weapon, plays two cues, emits particles
		/// and starts a 300 ms squeeze.
		/// </summary>
		private void UpdateIsStunned()
		{
			if (!_prevIsStunned && IsStunned)
			{
				if (Weapon != null)
				{
					Weapon.Interrupt();
				}
				MainGame.Instance.SoundManager.PlayCue("daze");
				MainGame.Instance.SoundManager.PlayCue("Squeaky");
				_stunEmitter.Emit();
				_stompHeadEmitter.Emit();
				Squeeze(300);
			}

			_prevIsStunned = IsStunned;
		}

		/// <summary>
		/// Effects play only when the helmet is lost, not when it is gained.
		/// </summary>
		private void UpdateHasHelmet()
		{
			if (_prevHasHelmet && !HasHelmet)
			{
				MainGame.Instance.SoundManager.PlayCue("skullcrush");
				HitEmitter.Emit();
				
				SplintersEmitter.Emit();
			}

			_prevHasHelmet = HasHelmet;
		}

		/// <summary>
		/// Losing the ring drops it. Gaining the ring resets it.
		/// </summary>
		private void UpdateHasSwimRing()
		{
			if (_prevHasSwimRing && !HasSwimRing)
			{
				SwimRing.DropSwimRing();
			}
			else if (!_prevHasSwimRing && HasSwimRing)
			{
				SwimRing.Reset();
			}
			_prevHasSwimRing = HasSwimRing;
		}

		/// <summary>
		/// Any change in HasJetPack, on or off, resets the jet pack.
		/// </summary>
		private void UpdateHasJetPack()
		{
			if (_prevHasJetPack != HasJetPack)
			{
				JetPack.Reset();
			}
			_prevHasJetPack = HasJetPack;
		}

		private void UpdateHasShoes()
		{
			// While shoes are worn these values are reassigned every frame.
			if (HasShoes)
			{
				_prevHasShoes = true;
				GroundMovement = new MovementInfo() { Acceleration = 80f, MaxSpeed = 380f };
				MovementAnimations[MovementState.Run].Animation.Fps = 40f;
				JumpStrength = 700;
			}
			else if (_prevHasShoes)
			{
				// Runs once when shoes come off. The restored ground movement and jump strength
				// match the constructor's values.
				_prevHasShoes = false;
				GroundMovement = new MovementInfo { Acceleration = 60, MaxSpeed = 225 };
				MovementAnimations[MovementState.Run].Animation.Fps = 30f;
				JumpStrength = 600;
			}
			_shoeBack.IsVisible = _shoeFront.IsVisible = HasShoes;
		}

		/// <summary>
		/// Ground takes priority, then a swim ring inside a swim zone, then air. WaterMovement is
		/// used only with the swim ring. Example: ControlFactor 0.5 on ground gives acceleration 30
		/// and MaxSpeed 212.5.
		/// </summary>
		public void ApplyMovement()
		{
			if (IsOnGround)
			{
				CurrentMovement = GroundMovement;
			}
			else if (HasSwimRing && SwimRing.IsInSwimZone)
			{
				CurrentMovement = WaterMovement;
			}
			else
			{
				CurrentMovement = AirMovement;
			}
			if (ControlFactor < 1)
			{
				CurrentMovement = Lerp(HitMovement, CurrentMovement, ControlFactor);
			}
		}

		/// <summary>
		/// Interpolates Acceleration and MaxSpeed separately. l = 0 gives a and l = 1 gives b.
		/// </summary>
		private MovementInfo Lerp(MovementInfo a, MovementInfo b, float l)
		{
			return new MovementInfo()
			{
				Acceleration = MathHelper.Lerp(a.Acceleration, b.Acceleration, l),
				MaxSpeed = MathHelper.Lerp(a.MaxSpeed, b.MaxSpeed, l)
			};
		}

		/// <summary>
		/// Kept apart from Update, so the caller decides when weapon attacks advance.
		/// </summary>
		public void AttackUpdate(GameTime gameTime)
		{
			if (Weapon != null)
			{
				Weapon.UpdateAttack(gameTime);
			}
		}

		/// <summary>
		/// Sets the interval before restarting, so the cosine in Update spreads over the new
		/// length.
		/// </summary>
		public void Squeeze(int time)
		{
			_squeezeTimer.Interval = time;
			_squeezeTimer.Reset();
		}

		/// <summary>
		/// Blocks Weapon.UpdateInput in UpdateInput until time ms have passed.
		/// </summary>
		public void AttackCooldown(int time)
		{
			_canAttackTimer.Interval = time;
			_canAttackTimer.Reset();
		}

		/// <summary>
		/// Does nothing on clients. On the server, stunning again restarts the full 1500 ms.
		/// </summary>
		public void DoStun()
		{
			if (NetworkGame.IsServer)
			{
				IsStunned = true;
				_stunTimer.Reset();
			}
		}

		public override void Collision(CollisionInfo a, CollisionInfo b)
		{
			// Touching a boulder sets IdleFactor back to 1, so a push is not damped away at once.
			if (b.Actor is Boulder) IdleFactor = 1f;
			var otherCaveman = b.Actor as Caveman;
			if (otherCaveman != null)
			{
				// The head stomp applies when the contact is at Location 1 on this caveman and 0
				// on the other, while this caveman was moving down (positive Y).
				if(a.Location == 1f && b.Location == 0f && a.PreviousVelocity.Y > 0f) // Stomp thingo
				{
					// Gives an upward bounce of at least 400, keeping any faster upward speed
					// already present.
					if (Body.VelocityY > -400)
					{
						Body.VelocityY = -400;
					}
					// Only a stomping caveman landing on a grounded one stuns it. Any head contact
					// ends the stomp.
					if (otherCaveman.IsOnGround && IsStomping)
					{
						otherCaveman.DoStun();
					}
					IsStomping = false;
				}
				else otherCaveman.IdleFactor= 0.9f;
			}
		}

		public override void CollisionGround()
		{
			base.CollisionGround();
			// A stomp that lands on the ground squeezes the caveman for 300 ms.
			if (IsStomping)
			{
				Squeeze(300);
			}
		}

		public override void Draw(PrimitiveBatch primitiveBatch)
		{
			base.Draw(primitiveBatch);
		}

		public override void WriteSpawn(OutgoingMessage om)
		{
			base.WriteSpawn(om);

			// The index is sent as one byte, and ReadSpawn reads it back in the same position.
			om.Write((byte)_weaponIndex);
		}

		public override void ReadSpawn(IncomingMessage im)
		{
			base.ReadSpawn(im);

			// Sets the field and calls ChangeWeapon directly, so a weapon is attached even if the
			// index has not changed.
			_weaponIndex = im.ReadByte();
			ChangeWeapon();
		}

		/// <summary>
		/// The field order must match ReadUpdate exactly. The platform, swim and jet pack fields
		/// appear only when flags written earlier say so.
		/// </summary>
		public override void WriteUpdate(OutgoingMessage om)
		{
			base.WriteUpdate(om);

			om.Write(RunDirection == RunDirection.Right);
			om.Write(IsOnGround);
			om.Write(IsRunning);
			om.Write(IsStunned);
			om.Write(IsStomping);
			om.Write(CanJump);
			om.Write(HasHelmet);
			om.Write(HasShoes);
			om.Write(HasSwimRing);
			om.Write(HasJetPack);
			
			// A bool comes first, so ControlFactor is sent only while it is below 1. The reader
			// treats its absence as 1.
			om.Write(ControlFactor < 1);
			if (ControlFactor < 1) om.Write(ControlFactor);

			if (IsOnGround)
			{
				// The platform is sent as a byte index into World.Platforms, plus where along it
				// the caveman stands.
				om.Write((byte)World.Platforms.IndexOf(Platform));
				om.Write(ComputeGroundPositionFactor(Transform.Position));
			}

			if (HasSwimRing)
			{
				om.Write(IsSwimming);
			}

			if (HasJetPack)
			{
				om.Write(JetPack.IsIgnited);
			}

			om.Write((byte)WeaponIndex);
			if (Weapon != null)
			{
				Weapon.WriteUpdate(om);
			}
		}

		public override void ReadUpdate(IncomingMessage im)
		{
			base.ReadUpdate(im);

			RunDirection = im.ReadBoolean() ? RunDirection.Right : RunDirection.Left;
			IsOnGround = im.ReadBoolean();

			IsRunning = im.ReadBoolean();
			IsStunned = im.ReadBoolean();
			IsStomping = im.ReadBoolean();
			CanJump = im.ReadBoolean();

			HasHelmet = im.ReadBoolean();
			HasShoes = im.ReadBoolean();
			HasSwimRing = im.ReadBoolean();
			HasJetPack = im.ReadBoolean();

			// Reading the presence flag first keeps the stream aligned, whether or not the float
			// follows.
			if (im.ReadBoolean())
			{
				ControlFactor = im.ReadSingle();
			}
			else
			{
				ControlFactor = 1;
			}

			if (IsOnGround)
			{
				// Both values are read before the range check, so an unknown platform index skips
				// positioning without shifting the remaining reads.
				byte index = im.ReadByte();
				float groundPositionFactor = im.ReadSingle();
				if (index < World.Platforms.Count)
				{
					Platform = World.Platforms[index];
					float t = ComputeGroundPositionFactor(Transform.Position);
					// Smooth receives both the locally computed factor and the received one. The
					// position then comes from its result.
					t = Smooth(t, groundPositionFactor);

					Vector2 position = ComputePosition(t);
					SetPosition(position);
				}
			}

			if (HasSwimRing)
			{
				IsSwimming = im.ReadBoolean();
			}

			if (HasJetPack)
			{
				JetPack.IsIgnited = im.ReadBoolean();
			}

			// Goes through the property, so the weapon changes only when the index differs. The
			// weapon's own data follows.
			WeaponIndex = im.ReadByte();
			if (Weapon != null)
			{
				Weapon.ReadUpdate(im);
			}
		}

		/// <summary>
		/// thisRadius is the distance from the platform axis to the actor's position when standing:
		/// the actor capsule's scaled half height plus radius, its local Y offset, and the
		/// platform's scaled radius. The start point Min is shifted by that distance along
		/// MathUtil.Skew of the reversed axis. The result is X measured from that shifted start,
		/// divided by the platform's X span. Example: a platform from x 0 to 200 with no X shift
		/// and position x 50 gives 0.25.
		/// </summary>
		private float ComputeGroundPositionFactor(Vector2 position)
		{
			CapsuleCollider thisCol = Collider;
			CapsuleCollider platformCol = Platform.Collider;

			float thisRadius = (thisCol.Radius + thisCol.Height * 0.5f) * thisCol.Transform.WorldScale + thisCol.Transform.Position.Y + platformCol.Radius * platformCol.Transform.WorldScale;
			BoundingCapsule2 bc = platformCol.ToBoundingCapsule();
			Vector2 delta = bc.Max - bc.Min;
			Vector2 deltaRot = Vector2.Normalize(MathUtil.Skew(-delta)) * thisRadius;
			Vector2 bcMin = bc.Min + deltaRot;
			float v = position.X - bcMin.X;

			return v / delta.X;
		}

		/// <summary>
		/// Does the reverse of ComputeGroundPositionFactor: shifted start plus factor times the
		/// platform axis. Both methods must use the same offset for a round trip to work.
		/// </summary>
		private Vector2 ComputePosition(float groundPositionFactor)
		{
			CapsuleCollider thisCol = Collider;
			CapsuleCollider platformCol = Platform.Collider;

			float thisRadius = (thisCol.Radius + thisCol.Height * 0.5f) * thisCol.Transform.WorldScale + thisCol.Transform.Position.Y + platformCol.Radius * platformCol.Transform.WorldScale;
			BoundingCapsule2 bc = platformCol.ToBoundingCapsule();
			Vector2 delta = bc.Max - bc.Min;
			Vector2 deltaRot = Vector2.Normalize(MathUtil.Skew(-delta)) * thisRadius;
			return bc.Min + deltaRot + delta * groundPositionFactor;
		}

        public override void Destroyed()
        {
			// Particles are emitted only when the world position's Y is below World.Bounds.Max.Y.
			// The jet pack is always reset.
			if(Transform.WorldPosition.Y < World.Bounds.Max.Y)
				_destroyEmitter.Emit();

			JetPack.Reset();
        }
	}
}
