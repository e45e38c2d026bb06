/*
 * Runs a 2D camera that frames every tracked PhysicsActor inside WorldBox. Each Reset or Update
 * call recomputes the scale limits, the union of the actors' zoom boxes, a target scale and a
 * clamped target centre, in that order, and then rebuilds TransformMatrix. Reset jumps straight to
 * the target, while Update eases toward it. ScreenSize, WorldBox and ActorBox must be set before
 * either call, because the scale steps divide by ScreenSize.
 */
namespace MeIsland
{
    using System.Collections.Generic;
    using Bismuth.Framework;
    using Bismuth.Framework.Primitives;
    using MeIsland.Actors;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ZoomManager
    {
        #region Fields

        private readonly List<PhysicsActor> _actors = new List<PhysicsActor>();

        private float _minScale;
        private float _maxScale;

        private float _scale;
        private float _targetScale;

        private Vector2 _center;
        private Vector2 _targetCenter;

        private Matrix _transformMatrix = Matrix.Identity;
        private BoundingBox2 _zoomBox;

        /// <summary>
        /// Fraction of the remaining gap to the target that each Update closes. At 0.05, 5% is
        /// covered per call.
        /// </summary>
        private float _zoomSpeed = 0.05f;

        #endregion

        #region Properties

        public Vector2 ScreenSize { get; set; }

        public BoundingBox2 WorldBox { get; set; }

        public BoundingBox2 ActorBox { get; set; }

        public List<PhysicsActor> Actors
        {
            get { return _actors; }
        }

        public Matrix TransformMatrix
        {
            get { return _transformMatrix; }
        }

        public float ZoomSpeed
        {
            get { return _zoomSpeed; }
            set { _zoomSpeed = value; }
        }

        public float Scale
        {
            get { return _scale; }
        }

        public Vector2 Center
        {
            get { return _center; }
        }

        #endregion

        public void Reset()
        {
            ComputeMinAndMaxScale();
            ComputeZoomBox();
            ComputeTargetScale();
            ComputeTargetCenter();

            _scale = _targetScale;
            _center = _targetCenter;

            ComputeTransformMatrix();
        }

        /// <summary>
        /// The easing is applied per call and never reads gameTime, so the zoom speed depends on
        /// how often Update runs.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            ComputeMinAndMaxScale();
            ComputeZoomBox();
            ComputeTargetScale();
            ComputeTargetCenter();

            _scale += (_targetScale - _scale) * _zoomSpeed;
            _center += (_targetCenter - _center) * _zoomSpeed;

            ComputeTransformMatrix();
        }

        /// <summary>
        /// Scale is world units per screen unit. Example: a world of 4000x2000 on a 1280x720 screen
        /// gives (3.125, 2.78), so _maxScale is 2.78 and the view never shows more than the world's
        /// tighter axis. _minScale takes the larger actor-box ratio so that ActorBox always fits.
        /// </summary>
        private void ComputeMinAndMaxScale()
        {
            Vector2 worldScale = (WorldBox.Max - WorldBox.Min) / ScreenSize;
            Vector2 actorScale = (ActorBox.Max - ActorBox.Min) / ScreenSize;

            _maxScale = System.Math.Min(worldScale.X, worldScale.Y);
            _minScale = System.Math.Max(actorScale.X, actorScale.Y);
        }

        private void ComputeZoomBox()
        {
            if (_actors.Count > 0)
            {
                // Union of all actors in play
                _zoomBox = _actors[0].Transform.WorldPosition + _actors[0].ZoomBox;

                for (int i = 1; i < _actors.Count; i++)
                    _zoomBox = _zoomBox.Union(_actors[i].Transform.WorldPosition + _actors[i].ZoomBox);

                // Make sure the zoom box doesn't go beyond the world box
                _zoomBox = _zoomBox.Intersection(WorldBox);
            }
            else
            {
                _zoomBox = WorldBox;
            }
        }

        private void ComputeTargetScale()
        {
            // The larger ratio is used so the box fits on both axes. Example: 1600x600 on 1280x720
            // gives (1.25, 0.83), so the target is 1.25. Because the max clamp runs last,
            // _maxScale wins when _minScale is greater than _maxScale.
            Vector2 scale = (_zoomBox.Max - _zoomBox.Min) / ScreenSize;
            _targetScale = System.Math.Max(scale.X, scale.Y);

            if (_targetScale < _minScale) _targetScale = _minScale;
            if (_targetScale > _maxScale) _targetScale = _maxScale;
        }

        private void ComputeTargetCenter()
        {
            _targetCenter = _zoomBox.Center();

            // Half of the visible world extent. The centre is moved so the view edges stay inside
            // WorldBox. If the view is larger than the world on an axis, both checks fire and the
            // Max side is the one that holds.
            Vector2 viewSize = ScreenSize * _targetScale * 0.5f;

            // Clamp the camera to the world box
            if (_targetCenter.X < WorldBox.Min.X + viewSize.X) _targetCenter.X = WorldBox.Min.X + viewSize.X;
            if (_targetCenter.X > WorldBox.Max.X - viewSize.X) _targetCenter.X = WorldBox.Max.X - viewSize.X;
            if (_targetCenter.Y < WorldBox.Min.Y + viewSize.Y) _targetCenter.Y = WorldBox.Min.Y + viewSize.Y;
            if (_targetCenter.Y > WorldBox.Max.Y - viewSize.Y) _targetCenter.Y = WorldBox.Max.Y - viewSize.Y;
        }

        private void ComputeTransformMatrix()
        {
            var size = ScreenSize * 0.5f;
            var scale = 1.0f / _scale;

            // Moves _center to the origin, divides by _scale, then shifts to the middle of the
            // screen. Example: with scale 2, centre (1000,500) and screen 1280x720, the point
            // (1200,500) maps to (740,360).
            _transformMatrix = Matrix.CreateTranslation(-_center.X, -_center.Y, 0f) *
                               Matrix.CreateScale(scale, scale, 1f) *
                               Matrix.CreateTranslation(size.X, size.Y, 0f);
        }

        /// <summary>
        /// Replaces TransformMatrix with a fixed half-scale view centred on the virtual viewport,
        /// ignoring _center. The next Update or Reset overwrites it.
        /// </summary>
        public void UpdateDebug(GameTime gameTime)
        {
            // center the virtual view
            var vp = MainGame.Instance.ResolutionManager.VirtualViewport;
            var size = new Vector2(vp.Width, vp.Height) * 0.5f;

            // fixed debug transform relative to target screen
            _transformMatrix = Matrix.CreateScale(0.5f, 0.5f, 1f) *
                               Matrix.CreateTranslation(size.X, size.Y, 0f);
        }

        public void DrawDebug(PrimitiveBatch primitiveBatch)
        {
            // Combined with the resolution transform so the outlines line up with the scaled
            // output.
            primitiveBatch.TransformMatrix = _transformMatrix * MainGame.Instance.ResolutionManager.TransformMatrix;

            var brush = new PrimitiveBrush
            {
                BorderAlignment = BorderAlignment.Inside,
                BorderThickness = 8f,
                BorderColor = Color.YellowGreen,
                FillColor = Color.Transparent
            };

            primitiveBatch.DrawRectangle(WorldBox, Vector2.Zero, brush);

            // A single brush is reused for every rectangle, and only its border colour changes
            // between passes.
            brush.BorderColor = Color.Red;

            foreach (var actor in _actors)
                primitiveBatch.DrawRectangle(actor.Transform.WorldPosition + actor.ZoomBox, Vector2.Zero, brush);

            brush.BorderColor = Color.Purple; {
                // Uses the current eased _scale, not the target, so the purple box shows what the
                // camera actually frames right now.
                var viewSize = ScreenSize * _scale * 0.5f; {
                    var box = new BoundingBox2(-viewSize, viewSize);

                    primitiveBatch.DrawRectangle(_center + box, Vector2.Zero, brush);
                }
            }

            primitiveBatch.Apply();
        }
    }
}
