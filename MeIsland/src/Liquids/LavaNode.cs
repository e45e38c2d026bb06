/*
 * Renders an animated lava surface as a scene node. A WaterSimulator holds the surface heights:
 * Splash disturbs them and Update advances them. LoadContent resizes the simulator and wraps it in
 * a WaterMesh3D with orange fog and three directional lights. It also defines three mesh parts: a
 * textured top surface drawn by DrawBack, a textured near strip, and a cross-section face tinted
 * over the white pixel, the last two drawn by DrawFront. The mesh and parts exist only after
 * LoadContent, so it must run before either draw method.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Bismuth.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Bismuth.Framework;
using MeIsland.Helpers;

namespace MeIsland.Liquids
{
    public class LavaNode : Node, IWaterNode, ILoadContent
    {
        public string TextureAssetName
        {
            get;
            set;
        }

        /// <summary>
        /// Created with the node and initialized in the constructor, so Splash and Update already
        /// work before content is loaded.
        /// </summary>
        readonly WaterSimulator _waterSimulator = new WaterSimulator();
        readonly MainGame _game;
        WaterMesh3D _waterMesh;
        WaterMesh3DPart _waterMeshTopBG;
        WaterMesh3DPart _waterMeshTopFG;
        WaterMesh3DPart _waterMeshFront;

        public LavaNode()
        {
            _game = MainGame.Instance;
            _waterSimulator.Initialize();
        }

        public void LoadContent(IContentManager contentManager)
        {
            Texture2D texture = contentManager.Load<Texture2D>(this.TextureAssetName);

            // The bounds change by compound assignment, so MinX moves by −800 + 640 = −160 and
            // MaxX by +800 + 640 = +1440. That widens the span by 1600 and shifts it right. A
            // second LoadContent call would shift the bounds again. Initialize then runs again
            // with the new column count and bounds.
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
            // Depth is compressed to 80% and the whole mesh is raised 600 units in Y.
            _waterMesh.Effect.World = Matrix.CreateScale(1.0f, 1.0f, 0.8f) *
                Matrix.CreateTranslation(0.0f, 600f, 0.0f);
            // The fog fades the surface toward this orange between 40 and 320 units.
            _waterMesh.FogColor = new Color(255,66,0);
            _waterMesh.FogStart = 40.0f;
            _waterMesh.FogEnd = 320.0f;

            // Default three-light rig with per-pixel lighting and a tight highlight; the three
            // light directions are then replaced.
            _waterMesh.Effect.EnableDefaultLighting();
            _waterMesh.Effect.SpecularPower = 200.0f;
            _waterMesh.Effect.PreferPerPixelLighting = true;
            _waterMesh.Effect.DirectionalLight0.Direction = new Vector3(0.3242059f, 0.3162278f, -0.8915663f);
            _waterMesh.Effect.DirectionalLight1.Direction = new Vector3(0.9270472f, 0.3713907f, -0.05150267f);
            _waterMesh.Effect.DirectionalLight2.Direction = new Vector3(0.7588351f, 0.6507913f, 0.02529447f);
            // Initialize is called only after the simulator, effect and fog settings are in place.
            _waterMesh.Initialize();

            _waterMeshTopBG = new WaterMesh3DPart();
            _waterMeshTopBG.Texture = texture;
            // The lava top is drawn unlit, so its texture colour is not shaded by the lights
            // above.
            _waterMeshTopBG.LightingEnabled = false;
            // Rows run from Z 400 to Z −200. WaveScale is 0 on the two rows at 300 and above,
            // rises to 1 between Z 10 and −10, and falls back to 0.5 on the last row, so waves
            // appear mainly in the middle band.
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
            _waterMeshTopFG.LightingEnabled = false;
            // Covers the same Z range as the last four background rows but is transparent at Z 0
            // and −10. It fades in toward Z −100 and is fully opaque by −200.
            _waterMeshTopFG.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =    0.0f, WaveScale = 1.0f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z =  -10.0f, WaveScale = 1.0f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -100.0f, WaveScale = 0.8f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -200.0f, WaveScale = 0.5f, Color = Color.White }
            };

            _waterMeshFront = new WaterMesh3DPart();
            // A single white pixel as texture means each row's Color alone gives this face its
            // colour.
            _waterMeshFront.Texture = Texture2DHelper.WhitePixel;
            _waterMeshFront.LightingEnabled = false;
            // Every row sits at Z −200 and differs only in Y, which forms a vertical face. Colour
            // goes from transparent at Y −100, through bright orange at Y 0, to half-strength dark
            // red at Y 200. The two deepest rows carry no waves.
            _waterMeshFront.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y = -100f, Z = -200.0f, WaveScale = 0.5f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y =  -1f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(255,100,0,128) },
                new WaterMesh3DRowDefinition { Y =   0f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(255,150,0) },
                new WaterMesh3DRowDefinition { Y =   1f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(255,150,0,128) },
                new WaterMesh3DRowDefinition { Y =   2f, Z = -200.0f, WaveScale = 0.5f, Color = new Color(255,130,0,128)*0.99f },
                new WaterMesh3DRowDefinition { Y =  80f, Z = -200.0f, WaveScale = 0.0f, Color = new Color(246,58,0)*0.5f },
                new WaterMesh3DRowDefinition { Y = 200f, Z = -200.0f, WaveScale = 0.0f, Color = new Color(174,0,0)*0.5f }
            };

        }

        public void Splash(float x, float force)
        {
            // Only the simulator is disturbed; the mesh shows the result on its next draw.
            _waterSimulator.Splash(x, force);
        }

        public override void Update(GameTime gameTime)
        {
            _waterSimulator.Update(gameTime);
            // Pan drops 0.05 units per millisecond, about 0.83 per frame at 60 frames per second.
            // The null check lets Update run before LoadContent has built the mesh.
            if (_waterMesh != null) _waterMesh.Pan -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.05f;
        }

        public void DrawBack(Vector2 cameraPosition, float cameraZoom)
        {
            _waterMesh.Draw(_waterMeshTopBG, cameraPosition, cameraZoom);
        }

        public void DrawFront(Vector2 cameraPosition, float cameraZoom)
        {
            // The near strip is drawn first, then the cross-section face over it.
            _waterMesh.Draw(_waterMeshTopFG, cameraPosition, cameraZoom);
            _waterMesh.Draw(_waterMeshFront, cameraPosition, cameraZoom);
        }
    }
}
