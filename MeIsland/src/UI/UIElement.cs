/*
 * Base for UI actors. It holds navigation target names, selected, focused and enabled state, and a
 * rectangle in local space. It recomputes IsMouseOver on each Update and can draw the rectangle as
 * a border. The hover test maps the mouse through the resolution manager and then through the
 * inverse of the element's world matrix before checking Bounds. Bounds must therefore be given in
 * the element's local coordinates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Bismuth.Framework;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Input;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Common;

namespace MeIsland.UI
{
    public class UIElement : Actor, IPrimitive
    {
        public string ToolTip { get; set; }
        public string NextTargetName { get; set; }
        public string PreviousTargetName { get; set; }
        public string UpTargetName { get; set; }
        public string DownTargetName { get; set; }
        public string LeftTargetName { get; set; }
        public string RightTargetName { get; set; }
        public bool IsMouseOver { get; private set; }
        public bool IsSelected { get; set; }
        public bool IsFocused { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// In Button, leaving this all zeros switches the hover test to the sprite's bounds.
        /// </summary>
        public BoundingBox2 Bounds { get; set; }

        public UIElement()
        {
            IsEnabled = true;
        }

        public override void Update(GameTime gameTime)
        {
            // This is all the base Update does. Subclasses call it first, so their later checks
            // see this frame's hover.
            IsMouseOver = ComputeIsMouseOver();
        }

        protected virtual bool ComputeIsMouseOver()
        {
            var inputState = InputState.GetState();
            var mouseState = inputState.MouseState;

            var position = MouseHelper.GetPosition(mouseState, MainGame.Instance.ResolutionManager);
            position = Vector2.Transform(position, Matrix.Invert(Transform.WorldMatrix));

            return Bounds.Contains(position);
        }

        public virtual void Draw(PrimitiveBatch primitiveBatch)
        {
            // Selection and hover both give a white border, and anything else gives dark red.
            // Focus thickens the border from 4 to 6.
            var borderColor = IsSelected ? Color.White : IsMouseOver ? Color.White : Color.DarkRed;
            var borderThickness = IsFocused ? 6 : 4;

            var primitiveBrush = new PrimitiveBrush()
            {
                BorderAlignment = BorderAlignment.Outside,
                FillColor = Color.Transparent,
                BorderColor = borderColor,
                BorderThickness = borderThickness
            };

            var bounds = Bounds;
            // Inset by half a unit on each side, so (0,0)-(100,40) becomes (0.5,0.5)-(99.5,39.5).
            // The border is then drawn outside this rectangle.
            bounds.Min = bounds.Min + new Vector2(0.5f);
            bounds.Max = bounds.Max - new Vector2(0.5f);

            primitiveBatch.DrawRectangle(bounds, new Vector2(4), primitiveBrush, Transform.WorldMatrix);
        }
    }
}
