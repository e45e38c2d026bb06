/*
 * Offsets a background layer as if it sat at depth PositionZ behind the screen. A 45-degree field
 * of view and the virtual viewport's half-width and aspect ratio make camera motion shrink with
 * depth.
 */
using System;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Layers
{
    public class ParallaxLayer3D : Node, IParallaxLayer
    {
        private float _fov = MathHelper.ToRadians(45.0f);
        private float _fovTan;

        public float PositionZ
        {
            get;
            set;
        }

        public Vector2 PerspectiveOrigin
        {
            get;
            set;
        }

        public Vector2 PerspectiveScale
        {
            get;
            set;
        }

        public ParallaxLayer3D()
        {
            PerspectiveScale = Vector2.One;
            _fovTan = (float)Math.Tan(_fov * 0.5f);
        }

        public void UpdateOffset(Vector2 worldCenter, Vector2 cameraPosition, float cameraZoom)
        {
            var viewport = MainGame.Instance.ResolutionManager.VirtualViewport;

            float d = PositionZ;
            float w = viewport.Width / 2;
            float ar = viewport.AspectRatio;

            float df = cameraZoom * w;

            // The offset works out to (camera - origin) * (1 - dfd). With a 1280-wide 16:9
            // viewport, zoom 1 and depth 500, df is 640 and dfd is about 640/1008, or 0.63.
            float dfd = df / (df + _fovTan * ar * d);

            var eyePosition = cameraPosition - cameraPosition * dfd + PerspectiveOrigin * dfd - PerspectiveOrigin;

            Transform.Position = eyePosition * PerspectiveScale;
        }
    }
}
