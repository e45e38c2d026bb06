/*
 * Builds and draws a 3D water surface whose columns follow a WaterSimulator and whose rows come
 * from a WaterMesh3DPart. Initialize sets the projection and camera distance, places one mesh
 * column on each simulator column plus one extra column on each side, and builds the vertex and
 * index arrays once. Each Draw sets device state and the shared BasicEffect, fills the vertex
 * array from the part's rows and the simulator's wave heights, optionally recomputes normals, and
 * draws the triangles straight from the arrays. DrawNormals reuses the vertices left by the last
 * Draw to show each normal as a red line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Matrix = Microsoft.Xna.Framework.Matrix;
using MeIsland.Helpers;

namespace MeIsland.Liquids
{
    public class WaterMesh3D 
    {
        private readonly GraphicsDevice _graphicsDevice;
        /// <summary>
        /// Holds two line endpoints per mesh vertex and is filled only by DrawNormals.
        /// </summary>
        private VertexPositionColor[] _normalBuffer;
        /// <summary>
        /// Stores the mesh vertices row by row, so vertex (col, row) sits at row * _vertexCountCol
        /// + col; every Draw rewrites them.
        /// </summary>
        private VertexPositionNormalTextureColor[] _vertexBuffer;
        /// <summary>
        /// Triangle-list indices, built once in Initialize from the row count at that time.
        /// </summary>
        private short[] _indexBuffer;

        /// <summary>
        /// X position of each mesh column: the outer two reach ExcessSize beyond the simulator
        /// range, and the inner ones sit on the simulator columns.
        /// </summary>
        private float[] _columnDefinitions;

        private int _vertexCountCol;
        private int _vertexCountRow;
        private int _quadCountCol;
        private int _quadCountRow;

        /// <summary>
        /// Camera distance at zoom 1 at which one world unit on the Z = 0 plane covers one
        /// virtual-viewport pixel.
        /// </summary>
        private float _cameraPositionZ;

        public WaterMesh3D(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            _graphicsDevice = graphicsDevice;
            Effect = new BasicEffect(graphicsDevice);

            // Both act as multipliers, so 1 leaves the part's alpha and the normal slopes
            // unchanged.
            Alpha = 1.0f;
            NormalScale = 1.0f;
        }

        /// <summary>
        /// Basic effect with vertex color, texture, fog and lighting.
        /// </summary>
        public BasicEffect Effect { get; private set; }

        /// <summary>
        /// Must be set and initialized before Initialize, which reads its columns and X range.
        /// </summary>
        public WaterSimulator Simulator { get; set; }

        /// <summary>
        /// Distance the outer mesh columns extend past MinX and MaxX.
        /// </summary>
        public float ExcessSize { get; set; }
        public float Fov { get; set; }
        /// <summary>
        /// Horizontal texture shift in world units, added to X before scaling.
        /// </summary>
        public float Pan { get; set; }


        public Color FogColor { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; }

        public float Alpha { get; set; }
        public float NormalScale { get; set; }

        /// <summary>
        /// Splits each quad into two triangles that share the diagonal from its first vertex to the
        /// opposite corner. With 103 columns, quad (0, 0) has start 0 and yields 0, 1, 104 and 0,
        /// 104, 103. Indices are shorts, so the vertex count must stay within 32767.
        /// </summary>
        private short[] CreateIndexData()
        {
            // Order of generated quad:
            // 1 2 
            // 0 3

            var result = new short[_quadCountCol * _quadCountRow * 6];

            for (var row = 0; row < _quadCountRow; row++)
            {
                for (var col = 0; col < _quadCountCol; col++)
                {
                    var quad = (row * _quadCountCol + col) * 6;
                    var start = (row * _vertexCountCol) + col;

                    result[quad] = (short)(start);
                    result[quad + 1] = (short)(start + 1);
                    result[quad + 2] = (short)(start + _vertexCountCol + 1);

                    result[quad + 3] = (short)(start);
                    result[quad + 4] = (short)(start + _vertexCountCol + 1);
                    result[quad + 5] = (short)(start + _vertexCountCol);
                }
            }

            return result;
        }

        public void Initialize()
        {
            var resolution = MainGame.Instance.ResolutionManager.VirtualViewport;

            Effect.Projection = Matrix.CreatePerspectiveFieldOfView(Fov, resolution.AspectRatio, 1, 10000);
            // Because the aspect ratio is width over height, (width / 2) / aspect is half the
            // height, so at this distance the frustum's vertical extent at Z = 0 equals the
            // virtual height. For 1280×720 with a 90° Fov, tan 45° = 1 and 640 / 1.78 gives 360.
            _cameraPositionZ = (resolution.Width / 2) / ((float)Math.Tan(Fov * 0.5f) * resolution.AspectRatio);

            Effect.TextureEnabled = true;
            Effect.VertexColorEnabled = true;

            // Simulator columns plus one excess column on each side; 101 columns give 103.
            _vertexCountCol = Simulator.Columns.Length + 2;
            // Sizes the buffers; Draw later replaces it with each part's row count.
            _vertexCountRow = 20;

            // Quad count is 1 less
            _quadCountCol = _vertexCountCol - 1;
            _quadCountRow = _vertexCountRow - 1;

            // Prepare column definitions
            _columnDefinitions = new float[_vertexCountCol];

            _columnDefinitions[0] = Simulator.MinX - ExcessSize;
            _columnDefinitions[_vertexCountCol - 1] = Simulator.MaxX + ExcessSize;

            // Spacing between simulator columns. With MinX -200, MaxX 200 and 101 columns it is 4,
            // so mesh column i + 1 lies at -200 + 4i and column 101 lands on 200.
            var columnOffset = (Simulator.MaxX - Simulator.MinX) / (Simulator.Columns.Length - 1);

            for (var i = 0; i < Simulator.Columns.Length; i++)
            {
                _columnDefinitions[i + 1] = Simulator.MinX + i * columnOffset;
            }

            AllocateBuffers();
        }

        private void AllocateBuffers()
        {
            _vertexBuffer = new VertexPositionNormalTextureColor[_vertexCountCol * _vertexCountRow];
            _indexBuffer = CreateIndexData();
        }

        /// <summary>
        /// The part's row count drives vertex filling and the primitive count, so the arrays sized
        /// in Initialize must hold that many rows.
        /// </summary>
        public void Draw(WaterMesh3DPart part, Vector2 cameraPosition, float cameraZoom)
        {
            _vertexCountRow = part.RowDefinitions.Length;
            _quadCountRow = _vertexCountRow - 1;
            
            // Alpha blending with depth testing; culling is off so the surface shows from either
            // side, and wrap sampling lets texture coordinates run past 1 to tile.
            _graphicsDevice.BlendState = BlendState.AlphaBlend;
            _graphicsDevice.DepthStencilState = DepthStencilState.Default;
            _graphicsDevice.RasterizerState = RasterizerState.CullNone;
            _graphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            ApplyEffect(part, cameraPosition, cameraZoom);

            ComputeVertices(part);

            // Without lighting, the normals stay at the (0, -1, 0) set by ComputeVertices.
            if (part.LightingEnabled)
                ComputeNormals();

            FlushVertices();
        }

        private void ApplyEffect(WaterMesh3DPart part, Vector2 cameraPosition, float cameraZoom)
        {
            // Zoom scales the camera distance, so a zoom above 1 pulls the camera back and shows
            // more.
            var cameraZ = _cameraPositionZ * cameraZoom;

            // Flips Y and Z and offsets by the camera: a world point (x, y, z) maps to (x - camX,
            // camY - y, -(z + cameraZ)). World Y therefore grows downward like screen pixels, and
            // rows with larger Z lie farther away.
            Effect.View = new Matrix
            {
                M11 = 1,
                M22 = -1,
                M33 = -1,
                M44 = 1,
                M41 = -cameraPosition.X,
                M42 = cameraPosition.Y,
                M43 = -cameraZ
            };

            Effect.TextureEnabled = true;
            Effect.Texture = part.Texture;

            Effect.LightingEnabled = part.LightingEnabled;

            // Part alpha and mesh alpha multiply.
            Effect.Alpha = part.Alpha * Alpha;

            // Fog works on view depth, so adding cameraZ makes FogStart and FogEnd measure from
            // the Z = 0 plane at any zoom.
            Effect.FogEnabled = true;
            Effect.FogColor = FogColor.ToVector3();
            Effect.FogStart = FogStart + cameraZ;
            Effect.FogEnd = FogEnd + cameraZ;

            Effect.CurrentTechnique.Passes[0].Apply();
        }

        private void ComputeVertices(WaterMesh3DPart part)
        {
            // Texture coordinate per world unit: at TextureScale 1 one texel spans one world unit,
            // and a scale of 2 stretches it over two.
            var textureOffset = Vector2.One / (part.TextureScale * new Vector2(part.Texture.Width, part.Texture.Height));
            var index = 0;

            for (int row = 0; row < _vertexCountRow; row++ )
            {
                for (int col = 0; col < _vertexCountCol; col++)
                {
                    var rowDefinition = part.RowDefinitions[row];

                    var x = _columnDefinitions[col];
                    // Takes the wave height from the matching simulator column and scales it per
                    // row, so each row can follow the wave more or less strongly.
                    var wave = GetWave(col) * rowDefinition.WaveScale;

                    _vertexBuffer[index].Position = new Vector3(x, rowDefinition.Y + wave, rowDefinition.Z);
                    // Uses X and Z rather than the waved Y, so the texture does not slide up and
                    // down with the wave.
                    _vertexBuffer[index].TextureCoordinate = new Vector2(x + Pan, rowDefinition.Z) * textureOffset;
                    _vertexBuffer[index].Color = rowDefinition.Color;
                    // Reset on every call, so an unlit part does not keep normals computed for an
                    // earlier lit part.
                    _vertexBuffer[index].Normal = new Vector3(0, -1, 0);
                    
                    index++;
                }
            }
        }

        /// <summary>
        /// Mesh column i sits on simulator column i - 1. Clamping gives the two excess columns the
        /// wave of the nearest edge column; for example, mesh columns 0 and 1 both read simulator
        /// column 0.
        /// </summary>
        private float GetWave(int index)
        {
            index--;

            if (index < 0)
                index = 0;

            if (index > Simulator.Columns.Length - 1)
                index = Simulator.Columns.Length - 1;

            return Simulator.Columns[index].WavePosition;
        }

        /// <summary>
        /// Builds each normal from the slopes to the four neighbours. Each neighbour offset is
        /// rescaled to unit length along its own X or Z, so only its Y slope varies. On a flat
        /// surface every slope is 0 and the sum is (0, -4, 0), pointing toward negative Y like the
        /// default. Neighbouring rows must differ in Z and neighbouring columns in X, since the
        /// slopes divide by those gaps.
        /// </summary>
        private void ComputeNormals()
        {
            var index = 0;

            for (var row = 0; row < _vertexCountRow; row++)
            {
                for (var col = 0; col < _vertexCountCol; col++)
                {
                    var position = _vertexBuffer[index].Position;

                    var top = GetVertexPosition(col, row - 1) - position;
                    var bottom = GetVertexPosition(col, row + 1) - position;
                    var right = GetVertexPosition(col + 1, row) - position;
                    var left = GetVertexPosition(col - 1, row) - position;

                    // Origins are equal
                    // Therefore V0 / MagnitudeV0 = V1 / MagnitudeV1 = .... = Vn / MagnitudeVn                    
                    // And Z is constant so we can just drop the Z axis
                    // And normalize Y
                    // So that normal is calculated against normal of each individual vertex itself

                    // Top
                    top.Y = top.Y / top.Z;
                    top.Z = 1;

                    // Bottom
                    bottom.Y = bottom.Y / -bottom.Z;
                    bottom.Z = -1;

                    // Right
                    right.Y = right.Y / right.X;
                    right.X = 1;

                    // Left
                    left.Y = left.Y / -left.X;
                    left.X = -1;

                    // top - bottom + right - left
                    var up = new Vector3(0, bottom.Z - top.Z, top.Y - bottom.Y);
                    var side = new Vector3(right.Y - left.Y, left.X - right.X, 0);

                    up.Z *= NormalScale;
                    side.X *= NormalScale;

                    _vertexBuffer[index].Normal = up + side;

                    index++;
                }
            }
        }

        /// <summary>
        /// An off-grid neighbour reuses the clamped edge vertex moved one unit outward, giving a
        /// zero outward slope over a non-zero gap. For example, (col -1, row 2) returns vertex (0,
        /// 2) with X reduced by 1.
        /// </summary>
        private Vector3 GetVertexPosition(int col, int row)
        {            
            var position = GetVertexPositionClamp(col, row);

            if (col < 0)
                position.X = position.X - 1;

            if (row < 0)
                position.Z = position.Z + 1;

            if (col > _quadCountCol)
                position.X = position.X + 1;

            if (row > _quadCountRow)
                position.Z = position.Z - 1;

            return position;
        }

        /// <summary>
        /// The last valid column and row indices equal the quad counts, so clamping uses those.
        /// </summary>
        private Vector3 GetVertexPositionClamp(int col, int row)
        {
            if (col < 0) col = 0;
            if (row < 0) row = 0;
            if (col > _quadCountCol) col = _quadCountCol;
            if (row > _quadCountRow) row = _quadCountRow;

            return _vertexBuffer[row * _vertexCountCol + col].Position;
        }

        private void FlushVertices()
        {
            // Two triangles per quad: a 103 × 20 grid has 102 × 19 quads, giving 3876 triangles.
            var primitiveCount = (_vertexCountCol - 1) * (_vertexCountRow - 1) * 2;
            var vertexCount = _vertexCountCol * _vertexCountRow;

            _graphicsDevice.DrawUserIndexedPrimitives(
                PrimitiveType.TriangleList, 
                _vertexBuffer, 0, vertexCount,
                _indexBuffer, 0, primitiveCount,
                VertexPositionNormalTextureColor.VertexDeclaration
            );            
        }

        /// <summary>
        /// Must follow a Draw, since it reads the vertices and row count that Draw left. It
        /// switches the shared effect to plain vertex colour; the next Draw's ApplyEffect turns
        /// texture, fog and the part's lighting back on.
        /// </summary>
        public void DrawNormals(WaterMesh3DPart part)
        {
            AllocateNormalBuffer();

            var index = 0;

            for (var row = 0; row < _vertexCountRow; row++)
            {
                for (var col = 0; col < _vertexCountCol; col++)
                {
                    _normalBuffer[index * 2].Position = _vertexBuffer[index].Position;
                    // Each line starts at the vertex and runs 20 units along the unit normal.
                    _normalBuffer[index * 2 + 1].Position = _normalBuffer[index * 2].Position + Vector3.Normalize(_vertexBuffer[index].Normal) * 20.0f;

                    index++;
                }
            }
            
            Effect.FogEnabled = false;
            Effect.VertexColorEnabled = true;
            Effect.LightingEnabled = false;
            Effect.TextureEnabled = false;

            Effect.Techniques[0].Passes[0].Apply();
            
            FlushNormals();
        }

        private void AllocateNormalBuffer()
        {
            // Allocated again whenever a part has more rows than the buffer holds.
            if (_normalBuffer == null || _normalBuffer.Length < _vertexCountCol * _vertexCountRow * 2)
            {
                _normalBuffer = new VertexPositionColor[_vertexCountCol * _vertexCountRow * 2];

                // Colour is set only when the buffer is allocated; DrawNormals rewrites positions
                // alone.
                for (var i = 0; i < _normalBuffer.Length; i++)
                {
                    _normalBuffer[i].Color = Color.Red;
                }
            }
        }

        private void FlushNormals()
        {
            // A LineList counts lines, and there is one line per mesh vertex, so the vertex count
            // doubles as the primitive count.
            var vertexCount = _vertexCountCol * _vertexCountRow;

            _graphicsDevice.DrawUserPrimitives(
                PrimitiveType.LineList,
                _normalBuffer,
                0, vertexCount,
                VertexPositionColor.VertexDeclaration
            );
        }
    }
}
