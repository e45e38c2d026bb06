/*
 * Exercises four engine pieces in isolation: letterboxing and mouse mapping in the resolution
 * manager, scene changes through a transition, the "pressed once" input checks, and 2D capsule and
 * line geometry. Each test builds its objects directly, drives them frame by frame and compares
 * exact values: viewport rectangles, closest-point parameters, and the order of scene callbacks.
 * LogScene and TwoStepTransition append every call they receive to one shared list, so a single
 * assert checks the whole call order.
 */
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Input;
using Bismuth.Framework.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeIsland.Tests
{
    public class EngineCoreTests
    {
        [Fact]
        public void ResolutionManager_LetterBoxesVirtualResolutionAndMapsMouse()
        {
            var resolution = new ResolutionManager(null);
            resolution.SetDisplayResolution(1024, 768, false);
            // Scale is the smaller ratio, min(1024/1280, 768/720) = min(0.8, 1.067) = 0.8, so 720
            // becomes 576 and (768 - 576) / 2 = 96 pixels are left above and below.
            resolution.SetVirtualResolution(1280, 720);
            resolution.ApplyChanges();

            // 4:3 display: scale 0.8, 1024x576 centred with 96-pixel bars above and below.
            Assert.Equal(new Rectangle(0, 96, 1024, 576), resolution.DisplayViewport.Bounds);
            // The matrix holds only the scale. The corner lands at (1024, 576), not (1024, 672),
            // so callers must add or subtract the viewport offset themselves.
            Assert.Equal(new Vector2(1024, 576), Vector2.Transform(new Vector2(1280, 720), resolution.TransformMatrix));
            // The game's MouseHelper: window position minus viewport offset, then the inverse transform.
            var viewport = resolution.DisplayViewport;
            // (512, 384) minus the (0, 96) offset gives (512, 288). Dividing by 0.8 gives (640,
            // 360), the centre of the virtual screen.
            var mouse = new Vector2(512, 384) - new Vector2(viewport.X, viewport.Y);
            Assert.Equal(new Vector2(640, 360), Vector2.Transform(mouse, Matrix.Invert(resolution.TransformMatrix)));

            // Wider than 16:9: bars left and right.
            resolution.SetDisplayResolution(2000, 900, false);
            resolution.ApplyChanges();
            // min(2000/1280, 900/720) = min(1.5625, 1.25) = 1.25 gives 1600x900, with (2000 -
            // 1600) / 2 = 200 pixels on each side.
            Assert.Equal(new Rectangle(200, 0, 1600, 900), resolution.DisplayViewport.Bounds);

            // The debug overlay draws the game into a virtual-space part of the screen.
            resolution.SetDisplayResolution(1024, 768, false);
            resolution.ApplyChanges();
            // The rectangle is in virtual units. Scaled by 0.8, (640, 0, 640, 360) becomes (512,
            // 0, 512, 288), and the 96-pixel bar moves it to (512, 96).
            resolution.SetViewport(new Viewport(640, 0, 640, 360), true);
            Assert.Equal(new Rectangle(512, 96, 512, 288), resolution.DisplayViewport.Bounds);
            // The whole 1280-wide virtual space now has to fit 512 pixels, so the matrix scale
            // drops to 0.4: 1280 * 0.4 = 512 and 720 * 0.4 = 288.
            Assert.Equal(new Vector2(512, 288), Vector2.Transform(new Vector2(1280, 720), resolution.TransformMatrix));
            // Restores the letterboxed viewport computed by the last ApplyChanges.
            resolution.ResetViewport();
            Assert.Equal(new Rectangle(0, 96, 1024, 576), resolution.DisplayViewport.Bounds);
        }

        [Fact]
        public void SceneManager_ChangesSceneThroughTransition()
        {
            var log = new List<string>();
            var a = new LogScene("A", log);
            var b = new LogScene("B", log);
            var manager = new SceneManager();
            manager.AddScene("A", a);
            manager.AddScene("B", b);
            // The expected log has no Initialize or LoadContent entries, so this test requires
            // that AddScene and ChangeScene do not call them.
            manager.ChangeScene("A");
            manager.Update(new GameTime());
            manager.Draw(new GameTime());

            var transition = new TwoStepTransition(log);
            manager.ChangeScene("B", transition);
            // With a transition the change is deferred: A stays current until the transition
            // reports IsFinished.
            Assert.Same(a, manager.CurrentScene);
            // Frame 1: Begin, then T.Update (step 1), then T.Draw. Frame 2: T.Update (step 2,
            // finished), then B.Draw; B gets no Update in the frame where the swap happens. Frame
            // 3: B.Update, B.Draw.
            for (int i = 0; i < 3; i++)
            {
                manager.Update(new GameTime());
                manager.Draw(new GameTime());
            }

            Assert.Equal(new[] { "A.Update", "A.Draw", "Begin A B", "T.Update", "T.Draw", "T.Update", "B.Draw", "B.Update", "B.Draw" }, log);
            Assert.Same(b, manager.CurrentScene);
        }

        [Fact]
        public void InputState_PressedOnceIsTrueForOneUpdateOnly()
        {
            // The MouseState arguments are x, y, wheel, then left, middle, right, X1 and X2, so
            // "down" presses Space and the left button only.
            var up = new InputState(new KeyboardState(), new MouseState(), default, default, default, default);
            var down = new InputState(new KeyboardState(Keys.Space),
                new MouseState(0, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
                default, default, default, default);
            var keys = new List<bool>();
            var clicks = new List<bool>();
            // InputState keeps the current state statically. A press counts once only when the
            // previous Update saw the key up: up→down at steps 1 and 4. The held down at step 2
            // reads false.
            foreach (var state in new[] { up, down, down, up, down })
            {
                InputState.Update(state);
                keys.Add(InputState.GetState().KeyboardState.IsKeyPressedOnce(Keys.Space));
                clicks.Add(InputState.GetState().MouseState.IsButtonPressedOnce(MouseButtons.Left));
                // The right button is never pressed, so it must never report a fresh press.
                Assert.False(InputState.GetState().MouseState.IsButtonPressedOnce(MouseButtons.Right));
            }

            Assert.Equal(new[] { false, true, false, false, true }, keys);
            Assert.Equal(keys, clicks);
        }

        [Fact]
        public void CapsuleDistanceInfo_GivesClosestPointsFromFirstToSecond()
        {
            // The platform axis runs from (0,0) to (10,0). Location values are fractions along
            // each capsule's axis from its first point to its second.
            var platform = new BoundingCapsule2(new Vector2(0, 0), new Vector2(10, 0), 1);

            // The axes cross at (5,0), halfway along both, so the distance is zero and both
            // locations are 0.5.
            var crossing = BoundingCapsule2.DistanceInfo(new BoundingCapsule2(new Vector2(5, -5), new Vector2(5, 5), 1), platform);
            Assert.Equal(Vector2.Zero, crossing.Distance);
            Assert.Equal(0.5f, crossing.Location1, 5);
            Assert.Equal(0.5f, crossing.Location2, 5);

            // An upright actor (Max = feet) above the platform: its feet are exactly Location1 1.
            var standing = BoundingCapsule2.DistanceInfo(new BoundingCapsule2(new Vector2(3, -20), new Vector2(3, -2), 1), platform);
            Assert.Equal(new Vector2(0, 2), standing.Distance);
            Assert.Equal(1f, standing.Location1);
            Assert.Equal(0.3f, standing.Location2, 5);

            // Parallel and overlapping: the middle of the overlap.
            var parallel = BoundingCapsule2.DistanceInfo(new BoundingCapsule2(new Vector2(2, -3), new Vector2(6, -3), 1), platform);
            Assert.Equal(new Vector2(0, 3), parallel.Distance);
            Assert.Equal(0.5f, parallel.Location1, 5);
            Assert.Equal(0.4f, parallel.Location2, 5);

            // Parallel, apart: end to end.
            var apart = BoundingCapsule2.DistanceInfo(new BoundingCapsule2(new Vector2(12, -1), new Vector2(14, -1), 1), platform);
            Assert.Equal(new Vector2(-2, 1), apart.Distance);
            Assert.Equal(0f, apart.Location1);
            Assert.Equal(1f, apart.Location2);

            // The platform comes first here, so the distance runs from (4,0) on its axis to the
            // circle centre: (0, 1.5). That is under the radius sum 2, so they intersect.
            Assert.Equal(new Vector2(0, 1.5f), platform.Distance(new BoundingCircle(new Vector2(4, 1.5f), 1)));
            Assert.True(platform.Intersects(new BoundingCircle(new Vector2(4, 1.5f), 1)));
            // The gap from the axis to (4,3) is 3, more than the radius sum 2.
            Assert.False(platform.Intersects(new BoundingCapsule2(new Vector2(4, 3), new Vector2(4, 9), 1)));
        }

        [Fact]
        public void Line2_IntersectsAndTranslatesAlongItsNormal()
        {
            // The two points only set the direction; the line is treated as infinite, so it meets
            // y = x at y = 4, outside the span -10..-9.
            var vertical = new Line2(new Vector2(4, -10), new Vector2(4, -9));
            Assert.Equal(new Vector2(4, 4), vertical.Intersection(new Line2(Vector2.Zero, new Vector2(10, 10))));

            // As PlatformCollisionManager does: a negative offset lifts a left-to-right platform (-Y).
            var platform = new Line2(Vector2.Zero, new Vector2(10, 0));
            // Translate moves the line along its normal. For a left-to-right direction, -3 moves
            // it to y = -3.
            platform.Translate(-3);
            Assert.Equal(new Vector2(4, -3), vertical.Intersection(platform));
        }

        /// <summary>
        /// A scene that records each callback as "Name.Method" in the shared log.
        /// </summary>
        private class LogScene : Scene
        {
            private readonly List<string> _log;

            public LogScene(string name, List<string> log)
            {
                Name = name;
                _log = log;
            }

            public string Name { get; }

            public override void Initialize() => _log.Add(Name + ".Initialize");
            public override void LoadContent() => _log.Add(Name + ".LoadContent");
            public override void Update(GameTime gameTime) => _log.Add(Name + ".Update");
            public override void Draw(GameTime gameTime) => _log.Add(Name + ".Draw");
        }

        /// <summary>
        /// Reports finished after its second Update. Begin casts both scenes to LogScene, so it
        /// works only with those.
        /// </summary>
        private class TwoStepTransition : ISceneTransition
        {
            private readonly List<string> _log;
            private int _steps;

            public TwoStepTransition(List<string> log)
            {
                _log = log;
            }

            public bool IsFinished => _steps >= 2;

            public void Begin(Scene currentScene, Scene nextScene) =>
                _log.Add("Begin " + ((LogScene)currentScene).Name + " " + ((LogScene)nextScene).Name);
            public void Update(GameTime gameTime) { _steps++; _log.Add("T.Update"); }
            public void Draw(GameTime gameTime) => _log.Add("T.Draw");
        }
    }
}
