using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Effects
{
    /// <summary>
    /// Two-pass separable blur: the scene is drawn into a half-size target, blurred horizontally
    /// into a second target, then blurred vertically while being scaled back up to the display.
    /// </summary>
    public class Blur
    {
        private readonly MainGame _game;
        private readonly RenderTarget2D _renderTargetX;
        private readonly RenderTarget2D _renderTargetY;

        private Effect _effect;
        private EffectParameter _weightsParameter, _offsetsParameter;
        private float[] _sampleWeightsX, _sampleWeightsY;
        private Vector2[] _sampleOffsetsX, _sampleOffsetsY;

        public float BlurAmount { get; set; }
        public Color Color { get; set; }

        private Matrix _inverseTransformMatrix;
        public Matrix TransformMatrix { get; private set; }

        public Blur(MainGame game)
        {
            _game = game;

            Viewport displayViewport = game.ResolutionManager.DisplayViewport;

            // Half of 1280x720 (640x360) cuts the pixel cost of the blur and adds softness when
            // the image is scaled back up.
            _renderTargetX = new RenderTarget2D(game.GraphicsDevice, 1280 / 2, 720 / 2);
            _renderTargetY = new RenderTarget2D(game.GraphicsDevice, 1280 / 2, 720 / 2);

            // Scale from display space down to the render target, e.g. 640 / 1280 = 0.5; the
            // inverse is used for the final upscale.
            TransformMatrix = Matrix.CreateScale((float)_renderTargetX.Width / displayViewport.Width);
            _inverseTransformMatrix = Matrix.Invert(TransformMatrix);

            // BlurAmount is read only by LoadContent, so changing it later has no effect until
            // LoadContent runs again.
            BlurAmount = 3;
            Color = Color.White;
        }

        public void LoadContent()
        {
            _effect = _game.ContentManager.Load<Effect>("Effects/GaussianBlur");

            _weightsParameter = _effect.Parameters["SampleWeights"];
            _offsetsParameter = _effect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = _weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            _sampleWeightsX = new float[sampleCount];
            // Sample count depends on the shader; an odd count fills every slot, one centre tap
            // plus symmetric pairs.
            _sampleWeightsY = new float[sampleCount];

            _sampleOffsetsX = new Vector2[sampleCount];
            _sampleOffsetsY = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            Setup(_sampleWeightsX, _sampleOffsetsX, 1.0f / _renderTargetX.Width, 0);
            // Offsets are in texture coordinates, one texel being 1/640 horizontally and 1/360
            // vertically.
            Setup(_sampleWeightsY, _sampleOffsetsY, 0, 1.0f / _renderTargetY.Height);
        }

        /// <summary>
        /// Fills a centre tap followed by pairs of opposite taps along the direction (dx, dy).
        /// </summary>
        private void Setup(float[] sampleWeights, Vector2[] sampleOffsets, float dx, float dy)
        {
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps,
            // positioned along a line in both directions.
            for (int i = 0; i < sampleWeights.Length / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.

                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // With normalized weights the blurred image keeps the brightness of the source.
                sampleWeights[i] /= totalWeights;
            }
        }

        /// <summary>
        /// Computes a gaussian weight amount, where x is the distance from the origin and
        /// BlurAmount is the blur amount.
        /// </summary>
        private float ComputeGaussian(float x)
        {
            float blurAmount = BlurAmount;

            return (float)(1.0 / Math.Sqrt(2 * Math.PI * blurAmount) * Math.Exp(-(x * x) / (2 * blurAmount * blurAmount)));
        }

        /// <summary>
        /// Call before drawing the scene so that it lands in the first blur target.
        /// </summary>
        public void Begin()
        {
            _game.GraphicsDevice.SetRenderTarget(_renderTargetX);
        }

        /// <summary>
        /// Runs both blur passes and draws the result to the back buffer; it must follow Begin.
        /// </summary>
        public void End()
        {
            _game.GraphicsDevice.SetRenderTarget(_renderTargetY);

            _weightsParameter.SetValue(_sampleWeightsX);
            _offsetsParameter.SetValue(_sampleOffsetsX);

            _game.XnaSpriteBatch.Begin(_effect, Matrix.Identity);
            _game.XnaSpriteBatch.Draw(_renderTargetX, Vector2.Zero, Color.White);
            _game.XnaSpriteBatch.End();

            // Switching to the back buffer resets the viewport, so the display viewport is set
            // again after clearing.
            _game.GraphicsDevice.SetRenderTarget(null);
            _game.GraphicsDevice.Clear(Color.Black);
            _game.GraphicsDevice.Viewport = _game.ResolutionManager.DisplayViewport;

            _weightsParameter.SetValue(_sampleWeightsY);
            _offsetsParameter.SetValue(_sampleOffsetsY);

            // The inverse transform scales the half-size result back up to display size.
            _game.XnaSpriteBatch.Begin(_effect, _inverseTransformMatrix);
            _game.XnaSpriteBatch.Draw(_renderTargetY, Vector2.Zero, Color);
            _game.XnaSpriteBatch.End();
        }

    }
}
