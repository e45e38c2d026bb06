/*
 * Tests the animation, easing and particle code. A sample animation is loaded from XML, bound to a
 * small node tree, and stepped with GameTime values, and node properties are checked after each
 * step. Another test checks SineEase's end values and midpoints in each mode. The last binds a
 * particle emitter to a layer by name and follows its particles through emission, expiry into a
 * pool, and rate-based emission.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Animations.EasingFunctions;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Xml;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    public class AnimationTests
    {
        // 20 frames at 10 fps: Arm goes out in frames 0-10 and back in 10-20, hides at frame 15;
        // the root fades in over the whole animation, eased.
        private const string SampleAnimation = @"<Animation Fps=""10"" FrameCount=""20"">
  <Timelines>
    <PositionTimeline TargetName=""Arm"" From=""0 0"" To=""10 20"" Duration=""10"" EndTime=""10""/>
    <PositionTimeline TargetName=""Arm"" From=""10 20"" To=""0 0"" Duration=""10"" EndTime=""20""/>
    <IsVisibleTimeline TargetName=""Arm"" To=""false"" EndTime=""15""/>
    <OpacityTimeline From=""0"" To=""1"" Duration=""20"" EndTime=""20"">
      <EasingFunction><SineEase EasingMode=""EaseInOut""/></EasingFunction>
    </OpacityTimeline>
  </Timelines>
</Animation>";

        /// <summary>
        /// Total time is zero and elapsed time is the given span, which is how much each Update
        /// call advances.
        /// </summary>
        private static GameTime Seconds(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        private static Animation LoadSample()
        {
            // A Guid in the name keeps runs from colliding. The finally block removes the file
            // even if Load throws.
            string path = Path.Combine(Path.GetTempPath(), "e3_sample_animation_" + Guid.NewGuid() + ".xml");
            File.WriteAllText(path, SampleAnimation);
            try
            {
                return new XmlSerializer<Animation>().Load(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Animation_AppliesItsTimelinesOverFrames_StopsAtItsEndUnlessLooped()
        {
            var root = new Node { Name = "Root" };
            var arm = new Node { Name = "Arm" };
            root.Children.Add(arm);
            var animation = LoadSample();
            animation.Bind(root);
            animation.Play();

            // At 10 fps, 0.5 s is frame 5, halfway through the first Arm timeline, so Arm sits at
            // (5, 10). Opacity is 5/20 = 0.25 of the way through its timeline, and SineEase
            // EaseInOut gives (1 - cos(π/4)) / 2 ≈ 0.146.
            animation.Update(Seconds(0.5));
            Assert.Equal(5f, animation.FrameTime, 3);
            Assert.Equal(new Vector2(5, 10), arm.Transform.Position);
            Assert.True(arm.IsVisible);
            Assert.Equal((1 - Math.Cos(Math.PI / 4)) / 2, root.Transform.Opacity, 3);

            // Now at frame 15, halfway back from (10, 20) to (0, 0), Arm is again at (5, 10). The
            // visibility timeline has reached its EndTime of 15, so Arm is hidden.
            animation.Update(Seconds(1.0));
            Assert.Equal(new Vector2(5, 10), arm.Transform.Position);
            Assert.False(arm.IsVisible);
            Assert.Equal(AnimationState.Playing, animation.State);

            // Frame 25 would pass FrameCount 20, so the unlooped animation stops at frame 20 with
            // every timeline at its end value.
            animation.Update(Seconds(1.0));
            Assert.Equal(AnimationState.Stopped, animation.State);
            Assert.Equal(20f, animation.FrameTime);
            Assert.Equal(Vector2.Zero, arm.Transform.Position);
            Assert.Equal(1f, root.Transform.Opacity);

            // Posing by normalized time (as AnimationInfo does) and rewinding.
            animation.Timeline.Update(0.5f);
            // A normalized 0.5 of 20 frames is frame 10, the end of the first Arm timeline.
            Assert.Equal(new Vector2(10, 20), arm.Transform.Position);
            // After Reset the animation is neither stopped nor playing.
            animation.Reset();
            Assert.NotEqual(AnimationState.Stopped, animation.State);
            Assert.NotEqual(AnimationState.Playing, animation.State);

            animation.IsLooped = true;
            animation.Play();
            // When looped, 2.5 s is 25 frames, which wraps to frame 5 (25 - 20), so the frame-5
            // pose returns.
            animation.Update(Seconds(2.5));
            Assert.Equal(AnimationState.Playing, animation.State);
            Assert.Equal(5f, animation.FrameTime, 3);
            Assert.Equal(new Vector2(5, 10), arm.Transform.Position);
        }

        [Fact]
        public void SineEase_GivesItsEndsAndItsCurveInTheMiddle()
        {
            var ease = new SineEase();
            // In every mode, t = 0 gives the start value, t = 1 gives the end value, and t = 1.5
            // is held at the end value.
            foreach (EasingMode mode in Enum.GetValues(typeof(EasingMode)))
            {
                ease.EasingMode = mode;
                Assert.Equal(10f, ease.Ease(0f, 10f, 20f));
                Assert.Equal(20f, ease.Ease(1f, 10f, 20f));
                Assert.Equal(20f, ease.Ease(1.5f, 10f, 20f));
            }
            ease.EasingMode = EasingMode.EaseInOut;
            Assert.Equal(15f, ease.Ease(0.5f, 10f, 20f), 3);
            ease.EasingMode = EasingMode.EaseOut;
            // EaseOut rises fast early: 10 + 10·sin(π/4) ≈ 17.07. EaseIn is its mirror below, 20 -
            // 10·sin(π/4) ≈ 12.93.
            Assert.Equal(10f + 10f * Math.Sin(Math.PI / 4), ease.Ease(0.5f, 10f, 20f), 3);
            ease.EasingMode = EasingMode.EaseIn;
            Assert.Equal(20f - 10f * Math.Sin(Math.PI / 4), ease.Ease(0.5f, 10f, 20f), 3);
        }

        [Fact]
        public void ParticleEmitter_BoundToALayer_EmitsIntoIt_AndItsParticlesExpireIntoThePool()
        {
            var world = new Node();
            var layer = new ParticleLayer { Name = "Sparks" };
            var actor = new Node();
            // Equal min and max make each Emit produce exactly 3 particles, all with the same
            // velocity.
            var emitter = new ParticleEmitter { ParticleLayerName = "Sparks", MinCount = 3, MaxCount = 3, MinVelocity = new Vector2(10, 0), MaxVelocity = new Vector2(10, 0) };
            actor.Children.Add(emitter);
            world.Children.Add(layer);
            world.Children.Add(actor);
            var pool = new Pool<Particle>();
            layer.ParticleSystem.Pool = pool;

            // An emitter that was never bound to a layer must tolerate Emit.
            new ParticleEmitter().Emit();
            // Bind finds the emitter nested under actor and links it to the layer whose key
            // matches its ParticleLayerName.
            ParticleEmitterTree.Bind(world, new Dictionary<string, IParticleLayer> { { "Sparks", layer } });
            Assert.Same(layer, emitter.ParticleLayer);

            emitter.Emit();
            Assert.Equal(3, layer.ParticleSystem.Count);
            // The particles are expected to be alive after 0.5 s, and all gone and returned to the
            // pool after 1.1 s in total.
            layer.Update(Seconds(0.5));
            Assert.Equal(3, layer.ParticleSystem.Count);
            layer.Update(Seconds(0.6));
            Assert.Equal(0, layer.ParticleSystem.Count);
            Assert.Equal(3, pool.Count);

            // 10 per second over 0.55 s gives 5 particles. The 3 pooled particles are reused, so
            // the pool ends empty.
            emitter.EmitRate = 10f;
            emitter.Update(Seconds(0.55));
            Assert.Equal(5, layer.ParticleSystem.Count);
            Assert.Equal(0, pool.Count);
            // A disabled emitter adds nothing. The count holds at 5 because only the emitter, not
            // the layer, is updated.
            emitter.IsEnabled = false;
            emitter.Update(Seconds(1.0));
            Assert.Equal(5, layer.ParticleSystem.Count);
        }
    }
}
