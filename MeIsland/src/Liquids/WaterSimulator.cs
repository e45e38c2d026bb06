/*
 * Simulates a water surface as a line of spring columns spaced evenly between MinX and MaxX.
 * Initialize must run first to size the arrays from ColumnCount. Splash then pushes the column
 * nearest an X position, and each Update advances every column's spring and idle wave and passes
 * height differences to the neighbours. WaterMesh3D reads each column's WavePosition as its vertex
 * height.
 */
using Bismuth.Framework;
using Bismuth.Framework.Net;
using Bismuth.Framework.Physics;
using MeIsland.Net;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using MeIsland.Actors;

namespace MeIsland.Liquids
{
    public struct WaterColumn
    {
        public float TargetPosition;
        public float Position;
        public float Velocity;
        public float Timer;
        public float Speed;
        public float Offset;
        public float Height;
        public float WavePosition;

        /// <summary>
        /// Applies one spring step toward TargetPosition per call, not scaled by elapsed time; only
        /// the idle sine wave uses elapsedTime. WavePosition adds that sine, with Height as its
        /// amplitude, to the spring position.
        /// </summary>
        public void Update(float elapsedTime, float damping, float tension)
        {
            var x = TargetPosition - Position;
            Velocity += tension * x - Velocity * damping;
            Position += Velocity;

            // elapsedTime is in milliseconds, so a Speed of 0.008 advances the phase by 8 radians
            // per second.
            Timer += elapsedTime * Speed;
            WavePosition = Position + (float)Math.Sin(Offset + Timer) * Height;
        }
    }

    public class WaterSimulator
    {           
        public float Tension = 0.025f;
        public float Damping = 0.025f;
        public float Spread = 0.25f;

        private WaterColumn[] _columns;
        private float[] _lDeltas;
        private float[] _rDeltas;

        /// <summary>
        /// Read only by Initialize, so a change takes effect on the next Initialize.
        /// </summary>
        public int ColumnCount = 101;

        public float MinX = -200;
        public float MaxX = 200;

        public WaterColumn[] Columns
        {
            get { return _columns; }
        }

        public void Initialize()
        {
            _columns = new WaterColumn[ColumnCount];
            _lDeltas = new float[ColumnCount];
            _rDeltas = new float[ColumnCount];

            for (var i = 0; i < _columns.Length; i++)
            {
                _columns[i].TargetPosition = 0;
                _columns[i].Position = 0;
                _columns[i].Velocity = 0;
                _columns[i].Speed = 0.008f; 
                // A phase step of 0.1 radian per column staggers the idle wave between neighbours,
                // so it forms a moving ripple instead of all columns rising together.
                _columns[i].Offset = i * 0.1f;
                _columns[i].Height = 7;
            }
        }

        /// <summary>
        /// Maps x to the nearest column, rounding by adding 0.5, and replaces that column's
        /// velocity with force. With MinX -200, MaxX 200 and 101 columns, x = 3 gives 203 / 4 + 0.5
        /// = 51.25, so column 51. An x outside the range hits an edge column.
        /// </summary>
        public void Splash(float x, float force)
        {
            x -= MinX;
            
            var lastIndex = _columns.Length - 1;
            var offset = (MaxX - MinX) / lastIndex;
            var index = (int)MathHelper.Clamp(x / offset + 0.5f, 0, lastIndex);

            _columns[index].Velocity = force;
        }

        public void Update(GameTime gameTime)
        {
            var elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Update columns
            for (var i = 0; i < _columns.Length; i++)
            {
                _columns[i].Update(elapsedTime, Damping, Tension);
            }

            // Acceleration
            for (var j = 0; j < 1; j++)
            {
                for (var i = 0; i < _columns.Length; i++)
                {
                    if (i > 0)
                    {
                        // Positive when this column is higher, which lifts the left neighbour. The
                        // first column has no left neighbour and the last has none to the right.
                        _lDeltas[i] = Spread * (_columns[i].Position - _columns[i - 1].Position);
                        _columns[i - 1].Velocity += _lDeltas[i];
                    }

                    if (i < _columns.Length - 1)
                    {
                        _rDeltas[i] = Spread * (_columns[i].Position - _columns[i + 1].Position);
                        _columns[i + 1].Velocity += _rDeltas[i];
                    }
                }

                for (var i = 0; i < _columns.Length; i++)
                {
                    if (i > 0)
                    {
                        _columns[i - 1].Position += _lDeltas[i];
                    }

                    if (i < _columns.Length - 1)
                    {
                        _columns[i + 1].Position += _rDeltas[i];
                    }
                }
            }
        }
    }
}
