/*
 * Sets up and runs the single game instance. Initialize loads the configuration, sets the display
 * resolution and a fixed 1280×720 virtual resolution, then loads player inputs. LoadContent
 * creates the shared services, fonts and input maps, registers the menu scenes and starts at the
 * intro. Host, Join and ChangeWorld each build a fresh BattleScene around a different network
 * game, and LoadBattleScene swaps it in under the fixed name "BattleScene"; GotoLobby tears it
 * down again. Update handles the full-screen toggle and the F10 debug cycle, while Draw renders
 * either normally or into a shrunk viewport beside a network or texture-swap overlay, sharing
 * debug state with ResetDebug.
 */
using Bismuth.Framework;
using Bismuth.Framework.Audio;
using Bismuth.Framework.Content;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Input;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.Xml;
using MeIsland.Actors;
using MeIsland.Audio;
using MeIsland.Helpers;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Performance;
using MeIsland.Repositories;
using MeIsland.Scenes;
using MeIsland.SceneTransitions;
using MeIsland.Settings;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using SpriteBatch = Bismuth.Framework.Graphics.SpriteBatch;

namespace MeIsland
{
    public class MainGame : BismuthGame
    {
        private const string _networkAppName = "MeIsland";

        /// <summary>
        /// Four colours exposed through PlayerNameColors; the property returns this same array, not
        /// a copy.
        /// </summary>
        private readonly Color[] _playerNameColors = new[]
        {
            new Color(0, 121, 198),
            new Color(255, 50, 0),
            new Color(100, 255, 0),
            new Color(255, 0, 100)
        };

        /// <summary>
        /// The unwrapped batches are kept here so ResetDebug can restore the public SpriteBatch and
        /// XnaSpriteBatch properties after Graphics debug mode has replaced them with analyzers.
        /// </summary>
        private SpriteBatch _spriteBatch;
        private XnaSpriteBatch _xnaSpriteBatch;
        /// <summary>
        /// Created lazily in Network debug mode once a battle exists; ResetDebug sets it back to
        /// null.
        /// </summary>
        private NetworkGameMonitor _networkGameMonitor;
        /// <summary>
        /// Shared by both analyzers in Graphics mode and cleared at the start of each Draw, so it
        /// reflects one frame.
        /// </summary>
        private TextureTracker _textureTracker;
        /// <summary>
        /// Highest per-frame swap count since the last ResetDebug; frames with 5, 9 and 7 swaps
        /// leave it at 9.
        /// </summary>
        private int _maxTextureSwaps;
        private DebugMode _debugMode;

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed MainGame and is
        /// null before that.
        /// </summary>
        public static MainGame Instance { get; private set; }

        public Configuration Configuration { get; set; }
        public PlayerInput[] PlayerInputs { get; set; }
        public IntroScene IntroScene { get; set; }
        public TitleScene TitleScene { get; set; }
        public CreditScene CreditScene { get; set; }
        public LobbyScene LobbyScene { get; set; }
        public HostScene HostScene { get; set; }
        public BattleScene BattleScene { get; set; }
        public SceneInput SceneInput { get; set; }
        public MenuInput MenuInput { get; set; }
        public SpriteFont FontBig { get; set; }
        public SpriteFont DebugFont { get; set; }
        public Texture2D Cursor { get; set; }
        public ActorRepository ActorRepository { get; private set; }
        public WorldRepository WorldRepository { get; private set; }
        public CustomizationRepository CustomizationRepository { get; private set; }
        public Pool<Particle> Pool { get; private set; }
        public ISoundManager SoundManager { get; private set; }
        public ISpriteBatch SpriteBatch { get; private set; }
        public ISpriteBatch XnaSpriteBatch { get; private set; }
        public PrimitiveBatch PrimitiveBatch { get; private set; }

        public string NetworkAppName
        {
            get { return _networkAppName; }
        }

        public Color[] PlayerNameColors
        {
            get { return _playerNameColors; }
        }

        public MainGame()
        {
            Instance = this;
        }

        protected override void Initialize()
        {
            IsMouseVisible = false;

            // The configuration must be loaded before the resolution calls below, which read its
            // Video settings.
            Configuration = Configuration.Load();
            var videoSettings = Configuration.Video;

            // Auto-detection overwrites the stored width and height with the adapter's current
            // display mode, so a 1920×1080 desktop gives a 1920×1080 display resolution whatever
            // was saved.
            if (videoSettings.AutoDetectResolution)
            {
                var currentDisplayMode = GraphicsDevice.Adapter.CurrentDisplayMode;
                videoSettings.Width = currentDisplayMode.Width;
                videoSettings.Height = currentDisplayMode.Height;
            }

            ResolutionManager.SetDisplayResolution(videoSettings.Width, videoSettings.Height, videoSettings.IsFullScreen);
            // The virtual size stays 1280×720 whatever display size was chosen; the debug
            // viewports in Draw are half (640×360) and three quarters (960×540) of it.
            ResolutionManager.SetVirtualResolution(1280, 720);
            ResolutionManager.ApplyChanges();

            PlayerInputs = PlayerInput.Load();

            // base.Initialize is called last, after configuration, resolution and player inputs
            // are in place.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Base content loading runs before anything here is created.
            base.LoadContent();

            SoundManager = new XactSoundManager(
                "Content//Audio//MeIsland.xgs",
                "Content//Audio//SFX.xwb",
                "Content//Audio//SFX.xsb");

            Texture2DHelper.Initialize(GraphicsDevice);

            Pool = new Pool<Particle>();
            ActorRepository = new ActorRepository(ContentManager);

            WorldRepository = new WorldRepository(ContentManager);
            WorldRepository.Load();

            CustomizationRepository = new CustomizationRepository();
            CustomizationRepository.LoadUnlocks();

            // Each batch is stored twice: the private field keeps the real batch, while the public
            // property may later be replaced by an analyzer in Update.
            SpriteBatch = _spriteBatch = new SpriteBatch(GraphicsDevice);
            XnaSpriteBatch = _xnaSpriteBatch = new XnaSpriteBatch(GraphicsDevice);
            PrimitiveBatch = new PrimitiveBatch(GraphicsDevice, Services);

            // Scene and menu key mappings are read from XML files whose paths go through
            // FileHelper.CleanPath first.
            SceneInput = new XmlSerializer<SceneInput>().Load(FileHelper.CleanPath(@"Content\Input\SceneInput.xml"));

            MenuInput = new XmlSerializer<MenuInput>().Load(FileHelper.CleanPath(@"Content\Input\MenuInput.xml"));

            Globals.Font = ContentManager.Load<SpriteFont>("Fonts/JlDuckabushCaps28");
            Globals.FontScale = 0.54f;

            FontBig = ContentManager.Load<SpriteFont>("Fonts/JlDuckabushCaps125");
            DebugFont = ContentManager.Load<SpriteFont>("Fonts/SegoeUIMono10");
            Cursor = ContentManager.Load<Texture2D>("Textures/Cursor");

            // Each scene is registered under a string name that later ChangeScene and RemoveScene
            // calls must match exactly.
            SceneManager.AddScene("IntroScene", IntroScene = new IntroScene(this));
            SceneManager.AddScene("TitleScene", TitleScene = new TitleScene(this));
            SceneManager.AddScene("CreditScene", CreditScene = new CreditScene(this));
            SceneManager.AddScene("LobbyScene", LobbyScene = new LobbyScene(this));
            SceneManager.AddScene("HostScene", HostScene = new HostScene(this));

            // All five menu scenes load their content up front; the battle scene is only loaded
            // later, once per match.
            IntroScene.LoadContent();
            TitleScene.LoadContent();
            CreditScene.LoadContent();
            LobbyScene.LoadContent();
            HostScene.LoadContent();
            SceneManager.ChangeScene("IntroScene");
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Hosting builds a battle around a new ServerGame for the chosen world.
        /// </summary>
        public void Host(byte worldId)
        {
            BattleScene = new BattleScene(this, new ServerGame(this), worldId);
            LoadBattleScene();
        }

        /// <summary>
        /// Joining wraps the given peer and machine id in a ClientGame instead.
        /// </summary>
        public void Join(NetworkPeer peer, byte machineId, byte worldId)
        {
            BattleScene = new BattleScene(this, new ClientGame(this, peer, machineId), worldId);
            LoadBattleScene();
        }

        /// <summary>
        /// Changing world keeps the existing network game and only replaces the scene.
        /// </summary>
        public void ChangeWorld(NetworkGame networkGame, byte worldId)
        {
            BattleScene = new BattleScene(this, networkGame, worldId);
            LoadBattleScene();
        }

        /// <summary>
        /// Requires BattleScene to be set. Any earlier scene under the same name is removed before
        /// the new one is added, and content is loaded and Initialize called before the fade
        /// begins.
        /// </summary>
        public void LoadBattleScene()
        {
            SceneManager.RemoveScene("BattleScene");
            SceneManager.AddScene("BattleScene", BattleScene);
            BattleScene.LoadContent();
            BattleScene.Initialize();
            SceneManager.ChangeScene("BattleScene", new FadeSceneTransition(this));
        }

        /// <summary>
        /// Requires a current BattleScene, because its socket is closed first. The lobby is rebuilt
        /// rather than reused; then the battle scene is removed, its cues are stopped, the
        /// reference is cleared and debug mode is switched off.
        /// </summary>
        public void GotoLobby()
        {
            MusicNames.Play("song001");

            BattleScene.NetworkGame.Peer.Socket.Close();
            SceneManager.RemoveScene("LobbyScene");
            SceneManager.AddScene("LobbyScene", LobbyScene = new LobbyScene(this));
            LobbyScene.LoadContent();
            SceneManager.ChangeScene("LobbyScene", new FadeSceneTransition(this));

            SceneManager.RemoveScene("BattleScene");
            BattleScene.StopAllCues();
            BattleScene = null;

            _debugMode = DebugMode.None;
            ResetDebug();
        }

        /// <summary>
        /// Drops the debug helpers and restores the real sprite batches and the full viewport; runs
        /// on every F10 press and on return to the lobby.
        /// </summary>
        private void ResetDebug()
        {
            _networkGameMonitor = null;
            _textureTracker = null;
            _maxTextureSwaps = 0;
            SpriteBatch = _spriteBatch;
            XnaSpriteBatch = _xnaSpriteBatch;
            ResolutionManager.ResetViewport();
        }

        protected override void Update(GameTime gameTime)
        {
            var keyboardState = InputState.GetState().KeyboardState;

            // Alt+Enter flips the full-screen flag and reapplies the stored width and height with
            // it.
            if (keyboardState.IsKeyDown(Keys.LeftAlt) && keyboardState.IsKeyPressedOnce(Keys.Enter))
            {
                var videoSettings = Configuration.Video;
                videoSettings.IsFullScreen = !videoSettings.IsFullScreen;

                ResolutionManager.SetDisplayResolution(
                    videoSettings.Width, videoSettings.Height,
                    videoSettings.IsFullScreen);
                ResolutionManager.ApplyChanges();
            }

            // F10 cycles None, Network, Graphics and back to None; ResetDebug runs before each
            // step so the previous mode's helpers are dropped.
            if (keyboardState.IsKeyPressedOnce(Keys.F10))
            {
                ResetDebug();
                _debugMode++;
                if (_debugMode > DebugMode.Graphics)
                    _debugMode = DebugMode.None;
            }

            if (_debugMode != DebugMode.None)
            {
                if (_debugMode == DebugMode.Network)
                {
                    // The monitor needs a battle's network game, so Network mode shows no monitor
                    // until a battle exists.
                    if (_networkGameMonitor == null && BattleScene != null)
                        _networkGameMonitor = new NetworkGameMonitor(this, BattleScene.NetworkGame);
                    if (_networkGameMonitor != null) _networkGameMonitor.Update(gameTime);
                }
                // Entering Graphics mode wraps both batches in analyzers that feed one tracker, so
                // drawing done through the SpriteBatch or XnaSpriteBatch properties is recorded.
                if (_debugMode == DebugMode.Graphics)
                    if (_textureTracker == null)
                    {
                        _textureTracker = new TextureTracker(ContentManager);
                        SpriteBatch = new SpriteBatchAnalyzer(_spriteBatch, _textureTracker);
                        XnaSpriteBatch = new SpriteBatchAnalyzer(_xnaSpriteBatch, _textureTracker);
                    }
            }

            // base.Update runs after the debug handling, and the sound manager is updated last.
            base.Update(gameTime);
            SoundManager.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            if (_debugMode == DebugMode.None)
            {
                base.Draw(gameTime);
                return;
            }

            if (_debugMode == DebugMode.Network)
            {
                // Network mode draws the game into a 640×360 viewport at x = 640, then resets the
                // viewport before the monitor draws.
                ResolutionManager.SetViewport(new Viewport(640, 0, 640, 360), true);
                base.Draw(gameTime);
                ResolutionManager.ResetViewport();

                if (_networkGameMonitor != null) _networkGameMonitor.Draw(gameTime);
                return;
            }

            if (_debugMode == DebugMode.Graphics)
            {
                // Clearing before the draw makes GetInfo report only this frame's swaps; Update
                // creates the tracker when this mode is entered.
                _textureTracker.Clear();
                ResolutionManager.SetViewport(new Viewport(320, 0, 960, 540), true);
                base.Draw(gameTime);
                ResolutionManager.ResetViewport();

                var info = _textureTracker.GetInfo();
                if (info.Length > _maxTextureSwaps)
                    _maxTextureSwaps = info.Length;

                // The overlay uses the unwrapped batch, so its own text is not recorded. The
                // header sits at y = 0 and entry i at 12 + 12i, so the third entry is at y = 36.
                _xnaSpriteBatch.Begin();
                _xnaSpriteBatch.DrawString(DebugFont, "Total texture swaps: " + info.Length + " Max: " + _maxTextureSwaps, Vector2.Zero, Color.LightPink, 1f);
                for (int i = 0; i < info.Length; i++)
                    _xnaSpriteBatch.DrawString(DebugFont, info[i], new Vector2(0, 12 + i * 12), Color.White, 1f);
                _xnaSpriteBatch.End();
                return;
            }
        }

        /// <summary>
        /// Update advances the mode with ++ and wraps after Graphics, so the order of these members
        /// is the cycle order.
        /// </summary>
        private enum DebugMode
        {
            None,
            Network,
            Graphics
        }
    }
}
