/*
 * Renders a wide animated water surface for a title screen. The WaterSimulator takes splashes and
 * steps each Update. LoadContent sets up a WaterMesh3D with blue fog and coloured lights, plus two
 * textured parts: a long surface for DrawBack and a near strip for DrawFront. There is no separate
 * cross-section face. Each Update also advances a shared wave phase and recomputes the Y of every
 * row in both parts through UpdateRowWaves, so the rows roll in depth on top of the simulated
 * heights. LoadContent must run first because the mesh and parts start null.
 */
using System;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Bismuth.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.Layers;

namespace MeIsland.Liquids
{
    public class TitleWaterNode : Node, IWaterNode, ILoadContent
    {
        public string TextureAssetName
        {
            get;
            set;
        }

        /// <summary>
        /// Initialized at construction, so splashes and updates work before LoadContent.
        /// </summary>
        readonly WaterSimulator _waterSimulator = new WaterSimulator();
        readonly MainGame _game;
        WaterMesh3D _waterMesh;
        WaterMesh3DPart _waterMeshTopBG;
        WaterMesh3DPart _waterMeshTopFG;
        /// <summary>
        /// Wave phase shared by all rows; Update lowers it by 6 per second.
        /// </summary>
        float _waveTime;

        public TitleWaterNode()
        {
            _game = MainGame.Instance;
            _waterSimulator.Initialize();
        }

        public void LoadContent(IContentManager contentManager)
        {
            Texture2D texture = contentManager.Load<Texture2D>(this.TextureAssetName);

            // 201 columns. The bounds move by −700 + 640 = −60 for MinX and +700 + 640 = +1340 for
            // MaxX, a span 1400 wider. Initialize then rebuilds the simulator with these settings.
            _waterSimulator.ColumnCount = 201;
            _waterSimulator.MinX -= 700.0f;
            _waterSimulator.MaxX += 700.0f;
            _waterSimulator.MinX += 640.0f;
            _waterSimulator.MaxX += 640.0f;
            _waterSimulator.Initialize();

            _waterMesh = new WaterMesh3D(_game.GraphicsDevice);
            // A much larger excess than the battle liquids, paired with rows reaching Z −4000.
            _waterMesh.ExcessSize = 1500.0f;
            _waterMesh.Simulator = _waterSimulator;
            _waterMesh.Fov = MathHelper.ToRadians(45);
            // Unit scale, so depth is not compressed; the mesh is only lifted 600 units in Y.
            _waterMesh.Effect.World = Matrix.CreateScale(1.0f, 1.0f, 1.0f) *
                Matrix.CreateTranslation(0.0f, 600f, 0.0f);
            _waterMesh.FogColor = new Color(32, 116, 170);
            _waterMesh.FogStart = 40.0f;
            _waterMesh.FogEnd = 640.0f; // 1280 / 2

            _waterMesh.Effect.EnableDefaultLighting();
            // A softer highlight than the lava and swamp meshes, with normals scaled by 4.
            _waterMesh.Effect.SpecularPower = 50.0f;
            _waterMesh.Effect.PreferPerPixelLighting = true;
            _waterMesh.NormalScale = 4.0f;
            // Each light gets its own diffuse and specular colour; light 1 has black specular and
            // adds only diffuse colour.
            _waterMesh.Effect.DirectionalLight0.DiffuseColor = new Color(255, 245, 206).ToVector3();
            _waterMesh.Effect.DirectionalLight0.SpecularColor = new Color(147, 147, 147).ToVector3();
            _waterMesh.Effect.DirectionalLight0.Direction = new Vector3(0.1176697f, 0.5547003f, -0.8236878f);
            _waterMesh.Effect.DirectionalLight1.DiffuseColor = new Color(255, 203, 114).ToVector3();
            _waterMesh.Effect.DirectionalLight1.SpecularColor = new Color(0, 0, 0).ToVector3();
            _waterMesh.Effect.DirectionalLight1.Direction = new Vector3(-0.5884223f, 0.3939193f, -0.7061068f);
            _waterMesh.Effect.DirectionalLight2.DiffuseColor = new Color(81, 81, 81).ToVector3();
            _waterMesh.Effect.DirectionalLight2.SpecularColor = new Color(81, 81, 81).ToVector3();
            _waterMesh.Effect.DirectionalLight2.Direction = new Vector3(0f, 0.3417431f, 0.9397934f);
            _waterMesh.Initialize();

            _waterMeshTopBG = new WaterMesh3DPart();
            _waterMeshTopBG.Texture = texture;
            // Texture repeats at 1.5 scale and the whole part is drawn at 0.8 alpha.
            _waterMeshTopBG.TextureScale = new Vector2(1.5f);
            _waterMeshTopBG.Alpha = 0.8f;
            // Fifteen rows from Z 1000 to Z −4000. Only Z 100, 0 and −100 have a nonzero
            // WaveScale. Every Y written here is replaced by UpdateRowWaves on each Update.
            _waterMeshTopBG.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 1000.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 500.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 400.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 300.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 200.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 100.0f, WaveScale = 0.5f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 0.0f, WaveScale = 1.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -100.0f, WaveScale = 0.5f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -200.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -300.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -400.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -500.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -600.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -700.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -4000.0f, WaveScale = 0.0f, Color = Color.White }
            };

            _waterMeshTopFG = new WaterMesh3DPart();
            _waterMeshTopFG.Texture = texture;
            _waterMeshTopFG.TextureScale = new Vector2(1.5f);
            _waterMeshTopFG.Alpha = 0.8f;
            // The near strip is transparent at Z 100 and 0, opaque from Z −100 onward, and shares
            // the background's row spacing beyond that.
            _waterMeshTopFG.RowDefinitions = new WaterMesh3DRowDefinition[]
            {
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 100.0f, WaveScale = 1.0f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = 0.0f, WaveScale = 1.0f, Color = Color.Transparent },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -100.0f, WaveScale = 0.5f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -200.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -300.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -400.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -500.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -600.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -700.0f, WaveScale = 0.0f, Color = Color.White },
                new WaterMesh3DRowDefinition { Y = 0.0f, Z = -4000.0f, WaveScale = 0.0f, Color = Color.White }
            };
        }

        public void Splash(float x, float force)
        {
            _waterSimulator.Splash(x, force);
        }

        public override void Update(GameTime gameTime)
        {
            _waterSimulator.Update(gameTime);
            // Returning here also skips UpdateRowWaves, which would dereference the parts that are
            // still null before LoadContent.
            if (_waterMesh == null) return;
            _waterMesh.Pan -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.05f;
            // Lowers the phase by 0.006 per millisecond, about 0.1 per frame at 60 frames per
            // second.
            _waveTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.006f;
            UpdateRowWaves(_waterMeshTopBG);
            UpdateRowWaves(_waterMeshTopFG);
        }

        private void UpdateRowWaves(WaterMesh3DPart part)
        {
            for (int i = 0; i < part.RowDefinitions.Length; i++)
            {
                var definition = part.RowDefinitions[i];
                // Computes Y as sin(0.008·Z + phase) times an amplitude of clamp((800 − Z)·0.1, 0,
                // 12). Z 1000 gives amplitude 0 (flat), Z 700 gives 10, and Z 680 or less gives
                // 12. Rows 100 units apart are 0.8 radians out of phase. Because the phase falls,
                // crests travel toward larger Z at 6 / 0.008 = 750 units per second.
                definition.Y = (float)Math.Sin(definition.Z * 0.008f + _waveTime) *
                    MathHelper.Clamp((800.0f - definition.Z) * 0.1f, 0.0f, 12.0f);
            }
        }

        public void DrawBack(Vector2 cameraPosition, float cameraZoom)
        {
            // The background surface covers the full row range from Z 1000 to −4000.
            _waterMesh.Draw(_waterMeshTopBG, cameraPosition, cameraZoom);
        }

        public void DrawFront(Vector2 cameraPosition, float cameraZoom)
        {
            // Only the near strip is drawn in front, since this node has no cross-section face.
            _waterMesh.Draw(_waterMeshTopFG, cameraPosition, cameraZoom);
        }
    }
}
