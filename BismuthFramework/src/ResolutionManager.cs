using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework
{
    /// <summary>
    /// Draws a fixed virtual resolution on any display: scaled uniformly and centred (letter-boxed).
    /// DisplayViewport is that area in window pixels, TransformMatrix the virtual-to-display scale.
    /// </summary>
    public class ResolutionManager
    {
        private readonly GraphicsDeviceManager _graphics;
        private int _displayWidth = 1280;
        private int _displayHeight = 720;
        private bool _isFullScreen;

        public Viewport DisplayViewport { get; private set; }
        public Viewport VirtualViewport { get; private set; }
        public Matrix TransformMatrix { get; private set; }

        /// <summary>
        /// The graphics may be null (nothing is applied to a device then).
        /// </summary>
        public ResolutionManager(GraphicsDeviceManager graphics)
        {
            _graphics = graphics;
            VirtualViewport = new Viewport(0, 0, 1280, 720);
            ResetViewport();
        }

        public void SetDisplayResolution(int width, int height, bool isFullScreen)
        {
            _displayWidth = width;
            _displayHeight = height;
            _isFullScreen = isFullScreen;
        }

        public void SetVirtualResolution(int width, int height)
        {
            VirtualViewport = new Viewport(0, 0, width, height);
        }

        /// <summary>
        /// Applies the display size and full-screen flag to the graphics device, then resets the viewport.
        /// </summary>
        public void ApplyChanges()
        {
            if (_graphics != null)
            {
                _graphics.PreferredBackBufferWidth = _displayWidth;
                _graphics.PreferredBackBufferHeight = _displayHeight;
                _graphics.IsFullScreen = _isFullScreen;
                _graphics.ApplyChanges();
                // The device may not get the size asked for (e.g. a smaller screen): fit what it has.
                if (_graphics.GraphicsDevice != null)
                {
                    _displayWidth = _graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                    _displayHeight = _graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
                }
            }
            ResetViewport();
        }

        /// <summary>
        /// Draws into part of the screen: the virtual resolution is fitted into viewport, which is in
        /// virtual coordinates when isVirtual (e.g. 640 0 640 360 = top-right quarter of 1280x720),
        /// else in window pixels.
        /// </summary>
        public void SetViewport(Viewport viewport, bool isVirtual)
        {
            Rectangle area = viewport.Bounds;
            if (isVirtual)
            {
                Rectangle full = Fit(new Rectangle(0, 0, _displayWidth, _displayHeight), out float scale);
                area = new Rectangle(
                    full.X + (int)Math.Round(area.X * scale), full.Y + (int)Math.Round(area.Y * scale),
                    (int)Math.Round(area.Width * scale), (int)Math.Round(area.Height * scale));
            }
            Apply(area);
        }

        /// <summary>
        /// Back to the whole display.
        /// </summary>
        public void ResetViewport()
        {
            Apply(new Rectangle(0, 0, _displayWidth, _displayHeight));
        }

        private void Apply(Rectangle area)
        {
            Rectangle bounds = Fit(area, out float scale);
            DisplayViewport = new Viewport(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            TransformMatrix = Matrix.CreateScale(scale, scale, 1f);
            GraphicsDevice device = _graphics != null ? _graphics.GraphicsDevice : null;
            if (device != null)
                device.Viewport = DisplayViewport;
        }

        /// <summary>
        /// The largest area of the virtual aspect ratio centred in area, and its scale.
        /// </summary>
        private Rectangle Fit(Rectangle area, out float scale)
        {
            Viewport virtualViewport = VirtualViewport;
            scale = Math.Min((float)area.Width / virtualViewport.Width, (float)area.Height / virtualViewport.Height);
            int width = (int)Math.Round(virtualViewport.Width * scale);
            int height = (int)Math.Round(virtualViewport.Height * scale);
            return new Rectangle(area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
        }
    }
}
