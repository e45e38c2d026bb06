/*
 * Renders an animated swamp-water surface as a scene node. Splash and Update drive a
 * WaterSimulator, and a WaterMesh3D built in LoadContent draws its heights with olive fog and
 * three directional lights. Three parts share the mesh: a textured top surface for DrawBack, and
 * for DrawFront a textured near strip plus a cross-section face coloured over the white pixel.
 * Because the mesh and parts are created only in LoadContent, neither draw method may run before
 * it.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Bismuth.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Bismuth.Framework;
using MeIsland.Helpers;

namespace MeIsland.Liquids
{
    public class SwampWaterNode : Node, IWaterNode, ILoadContent
    {
        public string TextureAssetName
        {
            get;
            set;
        }

        /// <summary>
        /// Initialized in the constructor, so it can take splashes and updates before any content
        /// is loaded.
        /// </summary>
        readonly WaterSimulator _waterSimulator = new WaterSimulator();
        readonly MainGame _game;
        WaterMesh3D _waterMesh;
        WaterMesh3DPart _waterMeshTopBG;
        WaterMesh3DPart _waterMeshTopFG;
        WaterMesh3DPart _waterMeshFront;

        public SwampWaterNode()
        {
            _game = MainGame.Instance;
            _waterSimulator.Initialize();
        }

        public void LoadContent(IContentManager contentManager)
        {
            Texture2D texture = contentManager.Load<Texture2D>(this.TextureAssetName);

            // The compound assignments move MinX by −160 and MaxX by +1440 from their current
            // values, a span 1600 wider. Repeating LoadContent would move them again. The
            // following Initialize applies the 301 columns and the new bounds.
            _waterSimulator.ColumnCount = 301;
            _waterSimulator.MinX -= 800.0f;
            _waterSimulator.MaxX += 800.0f;
            _waterSimulator.MinX += 640.0f;
            _waterSimulator.MaxX += 640.0f;
            _waterSimulator.Initialize();

            _waterMesh = new WaterMesh3D(_game.GraphicsDevice);
            _waterMesh.ExcessSize = 400.0f;
            _waterMesh.Simulator = _waterSimulator;
            _waterMesh.Fov = MathHelper.ToRadians(45);
            // Depth is scaled to 0.8 and the mesh is lifted 600 units in Y.
            _waterMesh.Effect.World = Matrix.CreateScale(1.0f, 1.0f, 0.8f) *
                Matrix.CreateTranslation(0.0f, 600f, 0.0f);
            // Same RGB as the front face's row at Y 120; the fog runs from 40 to 320 units.
            _waterMesh.FogColor = new Color(90,99,36);
            _waterMesh.FogStart = 40.0f;
            _waterMesh.FogEnd = 320.0f;

            // Default lights with per-pixel shading and specular power 200, after which all three
            // directions are overridden.
            _waterMesh.Effect.EnableDefaultLighting();
            _waterMesh.Effect.SpecularPower = 200.0f;
            _waterMesh.Effect.PreferPerPixelLighting = true;
            _waterMesh.Effect.DirectionalLight0.Direction = new Vector3(0.3242059f, 0.3162278f, -0.8915663f);
            _waterMesh.Effect.DirectionalLight1.Direction = new Vector3(0.9270472f, 0.3713907f, -0.05150267f);
            _waterMesh.Effect.DirectionalLight2.Direction = new Vector3(0.7588351f, 0.6507913f, 0.02529447f);
            _waterMesh.Initialize();

            _waterMeshTopBG = new WaterMesh3DPart();
            // Unlike the front face, neither top part sets LightingEnabled, so both keep the
            // part's default lighting setting.
            _waterMeshTopBG.Texture = texture;
            // Rows span Z 400 to Z −200. The far rows are flat (WaveScale 0), waves peak at full
            // scale between Z 10 and −10, and they taper to 0.5 at the nearest row.
            _waterMeshTopBG.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  400.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  300.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  200.0f, WaveScale = 0.5f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  100.0f, WaveScale = 0.8f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =   10.0f, WaveScale = 1.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =    0.0f, WaveScale = 1.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  -10.0f, WaveScale = 1.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -100.0f, WaveScale = 0.8f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -200.0f, WaveScale = 0.5f, Color = Color.White }
            };

            _waterMeshTopFG = new WaterMesh3DPart();
            _waterMeshTopFG.Texture = texture;
            // Repeats the last four background rows but is transparent at Z 0 and −10, so it fades
            // in from Z −10 to −100.
            _waterMeshTopFG.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =    0.0f, WaveScale = 1.0f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  -10.0f, WaveScale = 1.0f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -100.0f, WaveScale = 0.8f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -200.0f, WaveScale = 0.5f, Color = Color.White }
            };

            _waterMeshFront = new WaterMesh3DPart();
            _waterMeshFront.Texture = Texture2DHelper.WhitePixel;
            _waterMeshFront.LightingEnabled = false;
            // A vertical face at Z −200: transparent at Y −1, solid green at Y 0 and 1, and a dark
            // shade at Y 2. At Y 120 and 200 it is half-strength green and brown with no waves.
            _waterMeshFront.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y =  -1f, Z = -200.0f, WaveScale = 0.5f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y =   0f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(106,117,43) },
                new WaterMesh3DRowDefinition { Y =   1f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(106,117,43) },
                new WaterMesh3DRowDefinition { Y =   2f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(50,52,22)*0.99f },
                new WaterMesh3DRowDefinition { Y = 120f, Z = -200.0f, WaveScale = 0.0f, Color = new Color(90,99,36)*0.5f },
                new WaterMesh3DRowDefinition { Y = 200f, Z = -200.0f, WaveScale = 0.0f, Color = new Color(75,55,31)*0.5f }
            };

        }

        public void Splash(float x, float force)
        {
            // Forwards to the simulator; nothing changes in the mesh until its next draw.
            _waterSimulator.Splash(x, force);
        }

        public override void Update(GameTime gameTime)
        {
            _waterSimulator.Update(gameTime);
            // About 50 units of pan per second. The mesh is null until LoadContent, hence the
            // check.
            if (_waterMesh != null) _waterMesh.Pan -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.05f;
        }

        public void DrawBack(Vector2 cameraPosition, float cameraZoom)
        {
            _waterMesh.Draw(_waterMeshTopBG, cameraPosition, cameraZoom);
        }

        public void DrawFront(Vector2 cameraPosition, float cameraZoom)
        {
            // Near strip first, then the cross-section face drawn over it.
            _waterMesh.Draw(_waterMeshTopFG, cameraPosition, cameraZoom);
            _waterMesh.Draw(_waterMeshFront, cameraPosition, cameraZoom);
        }
    }
}
