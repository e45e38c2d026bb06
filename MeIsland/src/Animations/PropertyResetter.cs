/*
 * Snapshots and restores single properties of scene nodes, with one class per property kind. On
 * Store each resetter copies its property from Target into Value, and on Reset it writes Value
 * back, so Target has to be set before either call. A property that is one component of a larger
 * value, such as a position axis or a colour channel, is restored by reading the whole value,
 * replacing that component and assigning it back. The other components keep their current values.
 * Colour resetters act only when Target is a Sprite.
 */
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Animations
{
    /// <summary>
    /// Value stays default(T) until Store runs, so calling Reset before Store writes that default
    /// to the node.
    /// </summary>
    public abstract class PropertyResetter<T> : IPropertyResetter
    {
        public abstract void Store();

        public abstract void Reset();

        /// <summary>
        /// AnimationResetter.Bind sets this to the animated node and compares it by reference to
        /// avoid duplicate resetters.
        /// </summary>
        public INode Target { get; set; }

        public T Value { get; set; }
    }

    public class PositionResetter : PropertyResetter<Microsoft.Xna.Framework.Vector2>
    {
        public override void Store()
        {
            Value = Target.Transform.Position;
        }

        public override void Reset()
        {
            // Writes the whole Vector2, so both axes return to their stored values.
            Target.Transform.Position = Value;
        }
    }

    public class PositionXResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.Position.X;
        }

        public override void Reset()
        {
            // Read-modify-write restores only X, and Y keeps the node's value at reset time: a
            // stored X of 10 on a current (40, 5) gives (10, 5).
            var position = Target.Transform.Position;
            position.X = Value;
            Target.Transform.Position = position;
        }
    }

    public class PositionYResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.Position.Y;
        }

        public override void Reset()
        {
            // Same pattern as the X resetter, restoring only the Y component.
            var position = Target.Transform.Position;
            position.Y = Value;
            Target.Transform.Position = position;
        }
    }

    public class RotationResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.Rotation;
        }

        public override void Reset()
        {
            Target.Transform.Rotation = Value;
        }
    }

    public class ScaleResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.Scale;
        }

        public override void Reset()
        {
            Target.Transform.Scale = Value;
        }
    }

    public class ScaleXResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.ScaleX;
        }

        public override void Reset()
        {
            Target.Transform.ScaleX = Value;
        }
    }

    public class ScaleYResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.ScaleY;
        }

        public override void Reset()
        {
            Target.Transform.ScaleY = Value;
        }
    }

    public class FlipXResetter : PropertyResetter<bool>
    {
        public override void Store()
        {
            Value = Target.Transform.FlipX;
        }

        public override void Reset()
        {
            Target.Transform.FlipX = Value;
        }
    }

    public class FlipYResetter : PropertyResetter<bool>
    {
        public override void Store()
        {
            Value = Target.Transform.FlipY;
        }

        public override void Reset()
        {
            Target.Transform.FlipY = Value;
        }
    }

    public class OpacityResetter : PropertyResetter<float>
    {
        public override void Store()
        {
            Value = Target.Transform.Opacity;
        }

        public override void Reset()
        {
            Target.Transform.Opacity = Value;
        }
    }

    public class IsVisibleResetter : PropertyResetter<bool>
    {
        public override void Store()
        {
            // Visibility is read from the node itself, not from its Transform.
            Value = Target.IsVisible;
        }

        public override void Reset()
        {
            Target.IsVisible = Value;
        }
    }

    public class ZIndexResetter : PropertyResetter<int>
    {
        public override void Store()
        {
            Value = Target.ZIndex;
        }

        public override void Reset()
        {
            Target.ZIndex = Value;
        }
    }

    /// <summary>
    /// Narrows Target to Sprite for colour properties. For any other node type both Store and Reset
    /// do nothing, so Value stays at its default.
    /// </summary>
    public abstract class SpritePropertyResetter<T> : PropertyResetter<T>
    {
        protected abstract void Store(Sprite target);

        protected abstract void Reset(Sprite target);

        public override void Store()
        {
            var sprite = Target as Sprite;
            if(sprite != null)
                Store(sprite);
        }

        public override void Reset()
        {
            var sprite = Target as Sprite;
            if(sprite != null)
                Reset(sprite);
        }
    }

    /// <summary>
    /// Restores all four channels at once, unlike the single-channel resetters below.
    /// </summary>
    public class ColorResetter : SpritePropertyResetter<Microsoft.Xna.Framework.Color>
    {
        protected override void Store(Sprite target)
        {
            Value = target.Color;
        }

        protected override void Reset(Sprite target)
        {
            target.Color = Value;
        }
    }

    /// <summary>
    /// Channels are kept as bytes from 0 to 255, not as the 0-to-1 floats that the blend selectors
    /// read.
    /// </summary>
    public class ColorRResetter : SpritePropertyResetter<byte>
    {
        protected override void Store(Sprite target)
        {
            Value = target.Color.R;
        }

        protected override void Reset(Sprite target)
        {
            // Only the red channel is replaced; green, blue and alpha keep their current values.
            var color = target.Color;
            color.R = Value;
            target.Color = color;
        }
    }

    public class ColorGResetter : SpritePropertyResetter<byte>
    {
        protected override void Store(Sprite target)
        {
            Value = target.Color.G;
        }

        protected override void Reset(Sprite target)
        {
            var color = target.Color;
            color.G = Value;
            target.Color = color;
        }
    }

    public class ColorBResetter : SpritePropertyResetter<byte>
    {
        protected override void Store(Sprite target)
        {
            Value = target.Color.B;
        }

        protected override void Reset(Sprite target)
        {
            var color = target.Color;
            color.B = Value;
            target.Color = color;
        }
    }

    public class ColorAResetter : SpritePropertyResetter<byte>
    {
        protected override void Store(Sprite target)
        {
            Value = target.Color.A;
        }

        protected override void Reset(Sprite target)
        {
            var color = target.Color;
            color.A = Value;
            target.Color = color;
        }
    }
}
