using Bismuth.Framework;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Input;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MeIsland.Actors;
using MeIsland.Actors.Panels;
using MeIsland.Audio;
using MeIsland.Earthquakes;
using MeIsland.Effects;
using MeIsland.Net;
using MeIsland.Repositories;
using MeIsland.Rules;
using MeIsland.Settings;
using MeIsland.Worlds;
using System;

namespace MeIsland.Scenes
{
    /// <summary>
    /// The match screen. It runs the network game and its rules, keeps the camera zoom and
    /// earthquake shake, shows join and leave messages, and blurs the world behind the pause menu.
    /// </summary>
    public class BattleScene : Scene
    {
        private readonly Color _fontShadow = new Color(0, 0, 0, 150);
        private readonly string _arrowChar = Convert.ToChar(127).ToString();
        private readonly string _crownChar = Convert.ToChar(128).ToString();

        private int _frameSkip;
        private Blur _blur;

        public BattleScene(MainGame game, NetworkGame networkGame, byte worldId)
        {
            Game = game;
            NetworkGame = networkGame;
            WorldId = worldId;
        }

        public MainGame Game { get; private set; }
        public NetworkGame NetworkGame { get; private set; }
        public byte WorldId { get; private set; }
        public NetworkPlayer[] LocalPlayers { get; private set; }
        public PauseMenu PauseMenu { get; private set; }
        public BattleWorld World { get; private set; }
        public ZoomManager ZoomManager { get; private set; }
        public EarthquakeManager EarthquakeManager { get; private set; }
        public MessagePanel MessagePanel { get; private set; }

        public override void LoadContent()
        {
            _blur = new Blur(Game);
            _blur.LoadContent();

            // The pause menu is loaded and initialized up front but hidden, so opening it later
            // does not load anything.
            PauseMenu = Game.ContentManager.Load<PauseMenu>("Worlds/PauseMenu", true);
            PauseMenu.Game = Game;
            GameObjectTree.Initialize(PauseMenu);
            PauseMenu.IsVisible = false;

            var worldInfo = Game.WorldRepository.Get(WorldId);
            MusicNames.Play(worldInfo.Song);
            // Music starts before the world loads, using the song chosen for this world id.
            World = Game.ContentManager.Load<BattleWorld>(worldInfo.AssetName, true);
            World.Game = Game;
            World.Initialize();
        }

        /// <summary>
        /// Runs after LoadContent, because the zoom setup reads World.Bounds.
        /// </summary>
        public override void Initialize()
        {
            // Local players must exist before the network callbacks are hooked up and before the
            // rules are built, since the rules take this scene.
            InitializeLocalPlayers();

            NetworkGame.ConnectionToServerLost = ConnectionToServerLost;
            NetworkGame.PlayerJoined = PlayerJoined;
            NetworkGame.PlayerDisconnected = PlayerDisconnected;
            NetworkGame.WorldChanged = ChangeWorld;
            NetworkGame.CreateGameRules = CreateGameRules;

            ZoomManager = new ZoomManager();
            // The screen size matches the 1280x720 space that the resolution manager's transform
            // maps to.
            ZoomManager.ScreenSize = new Vector2(1280, 720);
            ZoomManager.WorldBox = this.World.Bounds;
            // Actor box from -250 to 250, used by the zoom manager along with the world bounds.
            ZoomManager.ActorBox = new BoundingBox2(-250.0f, 250.0f);
            ZoomManager.ZoomSpeed = 0.025f;
            ZoomManager.Reset();

            EarthquakeManager = new EarthquakeManager();

            MessagePanel = new MessagePanel(Game);
            MessagePanel.Transform.Position = new Vector2(0.0f, 32.0f);

            // Only the server builds real rules from the local configuration. Clients get
            // NullRules until the network supplies rules through CreateGameRules.
            if (NetworkGame.IsServer)
            {
                SetupGameRules();
            }
            else
            {
                NetworkGame.GameRules = new NullRules();
            }
        }

        private void SetupGameRules()
        {
            // The rules object is replaced before any setting is copied onto it, so the world
            // override below also receives the configured values.
            NetworkGame.GameRules = GameRulesHelper.Create(Game.Configuration.Rules.GameType, this);

            if (WorldId == 5) 
            {
                NetworkGame.GameRules = new RockLeagueRules(this);
            }

            // Rock League is always a team game; the other rules take the setting.
            NetworkGame.GameRules.IsTeamGame |= Game.Configuration.Rules.IsTeamGame;
            NetworkGame.GameRules.WinningScore = Game.Configuration.Rules.WinningScore;
            NetworkGame.GameRules.Time = Game.Configuration.Rules.Time;
            NetworkGame.GameRules.MaxPlayers = Game.Configuration.Rules.MaxPlayers;
            NetworkGame.GameRules.AIPlayers = Game.Configuration.Rules.AIPlayers;
            // LoadContent runs before Initialize, the same order CreateGameRules uses.
            NetworkGame.GameRules.LoadContent();
            NetworkGame.GameRules.Initialize();
        }

        /// <summary>
        /// Callback the network game uses to build rules of a given type. It does not copy the
        /// configured score, time or player limits.
        /// </summary>
        public IGameRules CreateGameRules(GameRulesType type)
        {
            var gameRules = GameRulesHelper.Create(type, this);
            gameRules.LoadContent();
            gameRules.Initialize();
            return gameRules;
        }

        public void InitializeLocalPlayers()
        {
            // Always four local slots, each tied to the configuration and input at the same index.
            LocalPlayers = new NetworkPlayer[4];
            for (int i = 0; i < 4; i++)
            {
                PlayerSettings gamePlayerSettings = Game.Configuration.Players[i];
                LocalPlayers[i] = new NetworkPlayer((byte)i, (byte)gamePlayerSettings.Team, gamePlayerSettings.Name, true, 0, false);
                LocalPlayers[i].Customizations = Game.CustomizationRepository.GetByIds(gamePlayerSettings.Customizations);
                LocalPlayers[i].PlayerInput = Game.PlayerInputs[i];
            }
        }

        public void ConnectionToServerLost()
        {
            // int.MaxValue as the duration keeps this message on screen.
            MessagePanel.AddMessage("CONNECTION TO SERVER LOST", Color.Red, int.MaxValue);
        }

        public void PlayerJoined(NetworkPlayer player)
        {
            MessagePanel.AddMessage(player.Name + " joined", new Color(100, 200, 255));
            MainGame.Instance.SoundManager.PlayCue("spawn_shout");
        }

        public void PlayerDisconnected(NetworkPlayer player)
        {
            MessagePanel.AddMessage(player.Name + " disconnected", new Color(255, 200, 100));
        }

        /// <summary>
        /// Jet pack cues are stopped before the world changes so their sounds do not carry over
        /// into the next world.
        /// </summary>
        public void ChangeWorld(byte worldId)
        {
            StopAllCues();
            Game.ChangeWorld(NetworkGame, worldId);
        }

        /// <summary>
        /// While paused, every local player gets empty input so game actions do not reach the
        /// cavemen. HidePauseMenu puts the real inputs back.
        /// </summary>
        private void ShowPauseMenu()
        {
            for (int i = 0; i < 4; i++)
            {
                LocalPlayers[i].PlayerInput = MeIsland.Input.PlayerInput.Empty;
            }
        }

        private void HidePauseMenu()
        {
            for (int i = 0; i < 4; i++)
            {
                LocalPlayers[i].PlayerInput = Game.PlayerInputs[i];
            }
        }

        /// <summary>
        /// Skips frames while X is held. The counter goes up twice on a skipped frame and resets
        /// once it reaches 10.
        /// </summary>
        private bool ShouldSkipFrame()
        {
            var keyboardState = Keyboard.GetState();
            if (keyboardState.IsKeyDown(Keys.X))
            {
                _frameSkip++;
                if (_frameSkip < 10)
                {
                    _frameSkip++;
                    return true;
                }
                else
                {
                    _frameSkip = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Server-only debug keys: spawning actors, starting a new match, and changing player 0's
        /// weapon, items (hold Y) or team (hold T).
        /// </summary>
        private void UpdateDebug()
        {
            if (NetworkGame.IsServer)
            {
                var keyboardState = Keyboard.GetState();

#if false // no OilDrum or FireRing actor exists
                if (keyboardState.IsKeyPressedOnce(Keys.K))
                {
                    NetworkGame.Spawn(ActorType.OilDrum, (byte)0,
                        new Vector2(640, -100), Vector2.Zero, 0.0f);
                }

                if (keyboardState.IsKeyPressedOnce(Keys.J))
                {
                    NetworkGame.Spawn(ActorType.FireRing, 
                        (byte)0, new Vector2(RandomHelper.Next(300, 980), -100), Vector2.Zero, 0.0f);
                }
#endif

                if (keyboardState.IsKeyPressedOnce(Keys.O))
                {
                    NetworkGame.NewMatch(0, 5);
                }

                // Player 0's caveman can be null, for example before it spawns, so the item keys
                // do nothing then.
                var caveman = LocalPlayers[0].Caveman;
                if (caveman != null)
                {
                    if (keyboardState.IsKeyDown(Keys.Y))
                    {
                        if (keyboardState.IsKeyPressedOnce(Keys.D0))
                        {
                            caveman.WeaponIndex = 0;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D1))
                        {
                            caveman.WeaponIndex = 1;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D2))
                        {
                            caveman.WeaponIndex = 2;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D3))
                        {
                            caveman.WeaponIndex = 3;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D4))
                        {
                            caveman.WeaponIndex = 4;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D9))
                        {
                            caveman.HasSwimRing = !caveman.HasSwimRing;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D8))
                        {
                            caveman.HasShoes = !caveman.HasShoes;
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D7))
                        {
                            caveman.HasJetPack = !caveman.HasJetPack;
                        }
                    }
                    else if (keyboardState.IsKeyDown(Keys.T))
                    {
                        if (keyboardState.IsKeyPressedOnce(Keys.D0))
                        {
                            caveman.SetTeam(0);
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D1))
                        {
                            caveman.SetTeam(1);
                        }
                        if (keyboardState.IsKeyPressedOnce(Keys.D2))
                        {
                            caveman.SetTeam(2);
                        }
                    }
                }
            }
        }

        private Vector2 ApplyEarthquake(Vector2 center)
        {
            // Without shake, the given center is returned unchanged. With shake, the zoom center
            // is mapped back through the inverse shake matrix.
            if (EarthquakeManager.Matrix == Matrix.Identity)
            {
                return center;
            }
            return Vector2.Transform(this.ZoomManager.Center, Matrix.Invert(EarthquakeManager.Matrix));
        }

        public void StopAllCues()
        {
            foreach (Caveman caveman in World.Cavemen)
            {
                caveman.JetPack.Reset();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Rule updates are bracketed by Begin and End on the network game.
            NetworkGame.Begin();
            NetworkGame.GameRules.Update(gameTime);
            NetworkGame.End();

            // The world still updates while the pause menu is open. Only player input is cut off.
            ZoomManager.Update(gameTime);

            EarthquakeManager.Update(gameTime);

            MessagePanel.Update(gameTime);

            UpdatePauseMenu(gameTime);

            // The parallax layers use the same shaken center and scale as World.Draw, so
            // backgrounds move with the camera.
            World.UpdateParallaxLayers(this.ZoomManager.WorldBox.Center(), ApplyEarthquake(this.ZoomManager.Center), this.ZoomManager.Scale);
        }

        private void UpdatePauseMenu(GameTime gameTime)
        {
            if (PauseMenu.IsVisible)
            {
                NodeTree.Update(PauseMenu, gameTime);

                // The menu can hide itself during its own update, so visibility is checked again
                // here to give the inputs back on the same frame.
                if (!PauseMenu.IsVisible)
                {
                    HidePauseMenu();
                }
            }
            else
            {
                // Quit and Pause both open the menu. While it is open, these keys are left to the
                // menu's own update.
                if (Game.SceneInput.Quit.IsPressedOnce || Game.SceneInput.Pause.IsPressedOnce)
                {
                    MainGame.Instance.SoundManager.PlayCue("menu_select");
                    PauseMenu.Show();
                    ShowPauseMenu();
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Matrix transformMatrix = Game.ResolutionManager.TransformMatrix;

            if (PauseMenu.IsVisible)
            {
                // The blur transform comes after the resolution transform, so the world is drawn
                // into the blur's space.
                Matrix blurMatrix = transformMatrix * _blur.TransformMatrix;

                _blur.Begin();

                // The world and the menu shadow go into the blurred image. The menu itself is
                // drawn sharp afterwards with the plain resolution transform.
                DrawWorld(gameTime, blurMatrix);

                Game.XnaSpriteBatch.Begin(blurMatrix);

                SpriteTree.Draw(PauseMenu.Shadow, Game.XnaSpriteBatch);

                Game.XnaSpriteBatch.End();

                _blur.End();

                PauseMenu.DrawLeather(gameTime, transformMatrix);

                Game.PrimitiveBatch.TransformMatrix = transformMatrix;
                PrimitiveTree.Draw(PauseMenu, Game.PrimitiveBatch);
                Game.PrimitiveBatch.Apply();

                Game.XnaSpriteBatch.Begin(transformMatrix);
                SpriteTree.Draw(PauseMenu, Game.XnaSpriteBatch);
                Game.XnaSpriteBatch.End();
            }
            else
            {
                DrawWorld(gameTime, transformMatrix);
            }
        }

        private void DrawWorld(GameTime gameTime, Matrix transformMatrix)
        {

            // Order of transforms: shake, then camera zoom, then resolution scaling.
            var matrix = EarthquakeManager.Matrix * this.ZoomManager.TransformMatrix * transformMatrix;

            World.Draw(ApplyEarthquake(this.ZoomManager.Center), this.ZoomManager.Scale, matrix);
            // Names are drawn in world space so they follow the cavemen under zoom and shake.
            Game.XnaSpriteBatch.Begin(matrix);
            DrawPlayerNames();
            Game.XnaSpriteBatch.End();

            // Rules overlay and messages use screen space only, so they are not zoomed or shaken.
            Game.XnaSpriteBatch.Begin(transformMatrix);
            NetworkGame.GameRules.Draw(Game.XnaSpriteBatch);
            MessagePanel.Draw(Game.XnaSpriteBatch);
            Game.XnaSpriteBatch.End();
        }

        private void DrawDebug(GameTime gameTime)
        {
            Game.PrimitiveBatch.TransformMatrix = EarthquakeManager.Matrix * this.ZoomManager.TransformMatrix * Game.ResolutionManager.TransformMatrix;
            PrimitiveTree.Draw(World, Game.PrimitiveBatch);
            Game.PrimitiveBatch.Apply();
        }

        /// <summary>
        /// Local human players are drawn in the second loop, so their names sit above remote and AI
        /// names.
        /// </summary>
        private void DrawPlayerNames()
        {
            for (int i = 0; i < NetworkGame.NetworkPlayers.Count; i++)
            {
                NetworkPlayer networkPlayer = NetworkGame.NetworkPlayers[i];
                if (!networkPlayer.IsLocal || networkPlayer.IsAI)
                {
                    if (networkPlayer.Caveman != null)
                    {
                        DrawPlayerName(networkPlayer.Caveman);
                    }
                }
            }
            for (int i = 0; i < LocalPlayers.Length; i++)
            {
                NetworkPlayer networkPlayer = LocalPlayers[i];
                if (networkPlayer.Caveman != null)
                {
                    DrawPlayerName(networkPlayer.Caveman);
                }
            }
        }

        private void DrawPlayerName(Caveman caveman)
        {
            NetworkPlayer networkPlayer = caveman.Player;
            caveman.Player.EnsureShortName(Globals.Font);
            Vector2 playerPosition = caveman.Transform.WorldPosition;

            // The label sits 75 units above the caveman's origin. The name sits another 20 above
            // the arrow, and the crown another 12 above that.
            playerPosition.Y -= 75.0f;

            if (networkPlayer.IsLocal && !networkPlayer.IsAI)
            {
                Color textColor = Game.PlayerNameColors[networkPlayer.PlayerIndex];
                if (NetworkGame.GameRules.IsTeamGame)
                {
                    // In team games, team 1 is blue and every other team is orange-red, instead of
                    // the per-player color.
                    textColor = (networkPlayer.Team == 1) ? Color.Blue : Color.OrangeRed;
                }
                DrawShadowText(_arrowChar, playerPosition, textColor);

                playerPosition.Y -= 20.0f;

                DrawShadowText(caveman.Player.ShortName, playerPosition, textColor);
            }
            else
            {
                // Remote and AI players get a white name and no arrow.
                DrawShadowText(caveman.Player.ShortName, playerPosition, Color.White);
            }

            if (networkPlayer.IsLeading)
            {
                playerPosition.Y -= 12.0f;
                DrawShadowText(_crownChar, playerPosition, Color.Yellow);
            }
        }

        private void DrawShadowText(string text, Vector2 position, Color color)
        {
            var textSize = Globals.Font.MeasureString(text) * Globals.FontScale;
            // Text is centered on the position using its scaled size. The shadow is drawn 1 unit
            // down and right, before the text so it stays underneath.
            position -= textSize * 0.5f;
            Game.XnaSpriteBatch.DrawString(Globals.Font, text, position + new Vector2(1.0f), _fontShadow, Globals.FontScale);
            Game.XnaSpriteBatch.DrawString(Globals.Font, text, position, color, Globals.FontScale);
        }
    }
}
