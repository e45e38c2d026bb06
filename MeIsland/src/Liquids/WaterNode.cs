/*
 * Links a spring-based wave simulator to a 3D water mesh and exposes splashes, per-frame updates
 * and two draw passes. LoadContent sizes the simulator from Bounds and ColumnCount, builds the
 * mesh against that simulator, and defines three strips: a background surface, a foreground
 * surface and a front face. Update advances the simulator and scrolls the mesh's Pan. DrawBack and
 * DrawFront hand one strip at a time to the mesh with the camera position and zoom. The draw
 * methods use the mesh that only LoadContent creates, so they must not run before it.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MeIsland.Helpers;

namespace MeIsland.Liquids
{
    /// <summary>
    /// Owns one simulator and one mesh, drawing the background strip behind the scene and the
    /// foreground strip and face in front.
    /// </summary>
    public class WaterNode : Node, IWaterNode, ILoadContent
    {
        private readonly MainGame _game;

        /// <summary>
        /// Handed to the mesh in LoadContent and also driven here by Splash and Update, so both act
        /// on the same columns.
        /// </summary>
        private readonly WaterSimulator _waterSimulator = new WaterSimulator();
        /// <summary>
        /// Null until LoadContent runs; Update checks for that, but the draw methods do not.
        /// </summary>
        private WaterMesh3D _waterMesh;

        /// <summary>
        /// Strip definitions built in LoadContent; each one is passed to the mesh's Draw on its
        /// own.
        /// </summary>
        private WaterMesh3DPart _waterMeshTopBG;
        private WaterMesh3DPart _waterMeshTopFG;
        private WaterMesh3DPart _waterMeshFront;

        public string TextureAssetName { get; set; }
        public BoundingBox2 Bounds { get; set; }
        public int ColumnCount { get; set; }

        public WaterNode()
        {
            _game = MainGame.Instance;

            // Creates default columns so Update and Splash work before LoadContent; LoadContent
            // rebuilds them with the configured count and bounds.
            _waterSimulator.Initialize();
        }

        public void LoadContent(IContentManager contentManager)
        {
            // One texture serves both surface strips; the front face uses a plain white texture
            // instead.
            var texture = contentManager.Load<Texture2D>(TextureAssetName);

            // Bounds and ColumnCount must be set before content loads, since the simulator and
            // mesh are sized here.
            _waterSimulator.ColumnCount = ColumnCount;
            // The simulator's X range matches the node's horizontal bounds, so the world X given
            // to Splash maps onto the columns spanning them.
            _waterSimulator.MinX = Bounds.Min.X;
            _waterSimulator.MaxX = Bounds.Max.X;
            _waterSimulator.Initialize();
            
            _waterMesh = new WaterMesh3D(_game.GraphicsDevice);            
            _waterMesh.ExcessSize = 400;
            _waterMesh.Simulator = _waterSimulator;
            _waterMesh.Fov = MathHelper.ToRadians(45.0f);
            // Shifts the water 600 units down and flattens its depth to 80 percent.
            _waterMesh.Effect.World = Matrix.CreateScale(1.0f, 1.0f, 0.8f) * Matrix.CreateTranslation(0, 600, 0);
            _waterMesh.FogColor = new Color(32, 116, 170);
            _waterMesh.FogStart = 40;
            _waterMesh.FogEnd = 320;
            
            _waterMesh.Effect.EnableDefaultLighting();
            _waterMesh.Effect.SpecularPower = 200;
            _waterMesh.Effect.PreferPerPixelLighting = true;

            // EnableDefaultLighting sets up three directional lights, and these lines replace
            // their directions, so they must come after that call.
            _waterMesh.Effect.DirectionalLight0.Direction = new Vector3(0.3242059f, 0.3162278f, -0.8915663f);
            _waterMesh.Effect.DirectionalLight1.Direction = new Vector3(0.9270472f, 0.3713907f, -0.05150267f);
            _waterMesh.Effect.DirectionalLight2.Direction = new Vector3(0.7588351f, 0.6507913f, 0.02529447f);

            // Initialize must follow setting Simulator, Fov and ExcessSize because it reads them.
            _waterMesh.Initialize();

            // Nine rows from Z 400 to -200, ordered far to near as the part requires. WaveScale
            // climbs 0, 0, 0.5, 0.8, then stays at 1 from Z 10 to -10 and falls back to 0.5, so
            // the surface moves fully only near Z 0 and lies flat in the distance.
            _waterMeshTopBG = new WaterMesh3DPart
            {
                Texture = texture,
                RowDefinitions = new[]
                {
                    new WaterMesh3DRowDefinition { Y = 0, Z = 400, WaveScale = 0, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = 300, WaveScale = 0, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = 200, WaveScale = 0.5f, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = 100, WaveScale = 0.8f, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = +10, WaveScale = 1, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = 0, WaveScale = 1, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -10, WaveScale = 1, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -100, WaveScale = 0.8f, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -200, WaveScale = 0.5f, Color = Color.White },                                                                
                }
            };

            // Repeats the background's last four rows. The first two rows are transparent and the
            // rest are white, so drawn in front of the scene this strip fades in between Z -10 and
            // -100.
            _waterMeshTopFG = new WaterMesh3DPart
            {
                Texture = texture,
                RowDefinitions = new[]
                {
                    new WaterMesh3DRowDefinition { Y = 0, Z = 0, WaveScale = 1, Color = Color.Transparent },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -10, WaveScale = 1, Color = Color.Transparent },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -100, WaveScale = 0.8f, Color = Color.White },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -200, WaveScale = 0.5f, Color = Color.White },                                                                
                }
            };

            // Vertical face at Z -200 drawn with a plain white texture, colored only by row colors
            // and unlit.
            _waterMeshFront = new WaterMesh3DPart
            {
                Texture = Texture2DHelper.WhitePixel,
                LightingEnabled = false,
                RowDefinitions = new[]
                {
                    new WaterMesh3DRowDefinition { Y = -1, Z = -200, WaveScale = 0.5f, Color = Color.Transparent },
                    new WaterMesh3DRowDefinition { Y = 0, Z = -200, WaveScale = 0.5f, Color = new Color(180, 180, 255) },
                    new WaterMesh3DRowDefinition { Y = +1, Z = -200, WaveScale = 0.5f, Color = new Color(180, 180, 255) },
                    new WaterMesh3DRowDefinition { Y = +2, Z = -200, WaveScale = 0.5f, Color = new Color(0, 0, 80) * 0.99f },
                    new WaterMesh3DRowDefinition { Y = +120, Z = -200, WaveScale = 0, Color = new Color(40, 73, 150) * 0.5f },
                    new WaterMesh3DRowDefinition { Y = Bounds.Max.Y, Z = -200, WaveScale = 0, Color = new Color(40, 73, 150) * 0.5f },
                }
            };
        }

        /// <summary>
        /// Forwards straight to the simulator, which clamps an x outside Bounds to the first or
        /// last column.
        /// </summary>
        public void Splash(float x, float force)
        {
            _waterSimulator.Splash(x, force);
        }

        public override void Update(GameTime gameTime)
        {
            // Also runs before LoadContent, on the default columns the constructor created.
            _waterSimulator.Update(gameTime);

            // Pan scrolls 0.05 units per millisecond, 50 per second.
            if (_waterMesh != null) _waterMesh.Pan -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.05f;
        }

        /// <summary>
        /// Only the background strip is drawn here, so this call belongs before the scene is drawn.
        /// </summary>
        public void DrawBack(Vector2 cameraPosition, float cameraZoom)
        {
            _waterMesh.Draw(_waterMeshTopBG, cameraPosition, cameraZoom);
        }

        public void DrawFront(Vector2 cameraPosition, float cameraZoom)
        {
            // Both strips get the same camera values, which keeps the front face lined up with the
            // surface's near edge at Z -200.
            _waterMesh.Draw(_waterMeshTopFG, cameraPosition, cameraZoom);
            _waterMesh.Draw(_waterMeshFront, cameraPosition, cameraZoom);
        }
    }
}
