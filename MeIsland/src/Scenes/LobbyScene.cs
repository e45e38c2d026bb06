/*
 * Runs the lobby screen. Four local player slots each set a name, a team and a five-part caveman
 * look, while the player picks a discovered server or types an IP address, then hosts, joins or
 * goes back. The constructor connects NetworkLobby events to the server list and to Game.Join, and
 * LoadContent loads the lobby world, finds its named UI nodes and fills the slots from the
 * configuration. Each Update applies clicks to the selected slot, works out which parts may be
 * worn, syncs the preview caveman, then handles navigation and polls the lobby. Draw layers the
 * world, caveman, name tag, version text, UI, an optional message overlay and the cursor. Settings
 * are written back before every scene change or connection attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bismuth.Framework;
using Bismuth.Framework.Input;
using Bismuth.Framework.Net;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Scenes;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.SceneGraph;
using MeIsland.Actors;
using MeIsland.Common;
using MeIsland.Helpers;
using MeIsland.Net;
using MeIsland.Repositories;
using MeIsland.Settings;
using MeIsland.UI;

namespace MeIsland.Scenes
{
    public class LobbyScene : Scene
    {
        private readonly NetworkLobby _lobby;
        private readonly Version _version;

        private readonly string _versionString;
        private readonly Color _fontShadow = new Color(0, 0, 0, 150);
        /// <summary>
        /// Marker glyph that DrawPlayerName draws above the caveman, below the player's name.
        /// </summary>
        private readonly string _arrowChar = ((char) 127).ToString();

        private Vector2 _mousePosition;

        /// <summary>
        /// One entry per local slot; index i pairs with Game.Configuration.Players[i] in both
        /// LoadSettings and SaveSettings.
        /// </summary>
        private PlayerInfo[] _players =
        {
            new PlayerInfo(), 
            new PlayerInfo(), 
            new PlayerInfo(), 
            new PlayerInfo()
        };

        /// <summary>
        /// Index into _players for the slot being edited and previewed. Update changes it when that
        /// slot's name text box becomes selected.
        /// </summary>
        private int _selectedPlayerIndex;

        private Button _backButton;
        private Button _hostButton;
        private Button _joinButton;
        private Button _teamButton;
        private ListBox _serverListBox;
        private TextBox _ipAddressTextBox;
        private Button _customizeHairButton;
        private Button _customizeNoseButton;
        private Button _customizeBeardButton;
        private Button _customizeClothesButton;
        private Button _customizeHelmetButton;

        private SelectionGroup _playerNamesSelectionGroup;
        private TextArea _toolTipTextArea;
        private TextArea _noServersTextArea;

        private bool _isHairAllowed;
        private bool _isNoseAllowed;
        private bool _isBeardAllowed;
        private bool _isClothesAllowed;
        private bool _isHelmetAllowed;

        /// <summary>
        /// Every UIElement in the lobby world. It is used both for the tooltip hover search, where
        /// the first match wins, and for drawing.
        /// </summary>
        private readonly List<UIElement> _uiElements = new List<UIElement>();
        private Caveman _caveman;
        /// <summary>
        /// Scratch list that UpdateCavemanCustomization rebuilds and clears every frame, so it
        /// stays empty between frames.
        /// </summary>
        private List<CustomizationItem> _items = new List<CustomizationItem>();

        public LobbyScene(MainGame game)
        {
            Game = game;

            _version = Assembly.GetExecutingAssembly().GetName().Version;
            _versionString = "VERSION " + _version.ToString();

            // These handlers use _serverListBox, which is only looked up in LoadContent, so they
            // rely on LoadContent having run first. An accepted connection goes straight to
            // Game.Join instead of a scene change here.
            _lobby = new NetworkLobby(Game.NetworkAppName);
            _lobby.ConnectionAccepted += Game.Join;
            _lobby.ServerAdded += s => _serverListBox.AddItem(s);
            _lobby.ServerRemoved += s => _serverListBox.RemoveItem(s);
        }

        public MainGame Game { get; set; }

        public World World { get; private set; }

        private PlayerInfo SelectedPlayer
        {
            get { return _players[_selectedPlayerIndex]; }
        }

        public override void LoadContent()
        {
            // The world has to be loaded and its game objects initialized before any NodeTree
            // lookup below can find the named nodes.
            World = Game.ContentManager.Load<World>("Worlds/Lobby", true);
            GameObjectTree.Initialize(World);

            NodeTree.FindAll(World, _uiElements);

            _backButton = NodeTree.Find<Button>(World, "BackButton");
            _hostButton = NodeTree.Find<Button>(World, "HostButton");
            _joinButton = NodeTree.Find<Button>(World, "JoinButton");
            _teamButton = NodeTree.Find<Button>(World, "TeamButton");

            _customizeHairButton = NodeTree.Find<Button>(World, "CustomizeHairButton");
            _customizeNoseButton = NodeTree.Find<Button>(World, "CustomizeNoseButton");
            _customizeBeardButton = NodeTree.Find<Button>(World, "CustomizeBeardButton");
            _customizeClothesButton = NodeTree.Find<Button>(World, "CustomizeClothesButton");
            _customizeHelmetButton = NodeTree.Find<Button>(World, "CustomizeHelmetButton");

            _ipAddressTextBox = NodeTree.Find<TextBox>(World, "IPAddressTextBox");
            _serverListBox = NodeTree.Find<ListBox>(World, "ServerListBox");
            // Clears whatever items the world asset holds, so the list shows only servers that the
            // ServerAdded events report.
            _serverListBox.ClearItems();

            _players[0].NameTextBox = NodeTree.Find<TextBox>(World, "PlayerName1");
            _players[1].NameTextBox = NodeTree.Find<TextBox>(World, "PlayerName2");
            _players[2].NameTextBox = NodeTree.Find<TextBox>(World, "PlayerName3");
            _players[3].NameTextBox = NodeTree.Find<TextBox>(World, "PlayerName4");
            _playerNamesSelectionGroup = NodeTree.Find<SelectionGroup>(World, "PlayerNamesSelectionGroup");
            // Starts editing on slot 0, matching the initial _selectedPlayerIndex of 0.
            _playerNamesSelectionGroup.Select(_players[0].NameTextBox);

            _toolTipTextArea = NodeTree.Find<TextArea>(World, "ToolTipTextArea");
            _noServersTextArea = NodeTree.Find<TextArea>(World, "NoServersTextArea");

            NodeTree.FindAll(World, _uiElements);

            // Needs the name text boxes and the IP text box found above, because it writes their
            // Text.
            LoadSettings();

            _caveman = NodeTree.Find<Caveman>(World);
            _caveman.IsOnGround = true;
            // The preview caveman is given a DummyGame as its network game, since no real session
            // exists in the lobby.
            _caveman.NetworkGame = new DummyGame(Game);
        }

        /// <summary>
        /// Fills all four slots from the configuration, then gives each slot with an empty name a
        /// random name. Names that are already set are removed from the repository in a first pass,
        /// before any random pick, and each picked name is removed right after it is used. This way
        /// the next GetRandomName call is made without any name already shown.
        /// </summary>
        public void LoadSettings()
        {
            LoadSettings(_players[0], Game.Configuration.Players[0]);
            LoadSettings(_players[1], Game.Configuration.Players[1]);
            LoadSettings(_players[2], Game.Configuration.Players[2]);
            LoadSettings(_players[3], Game.Configuration.Players[3]);
            _ipAddressTextBox.Text = Game.Configuration.Network.IP;

            var nameRepository = new CavemanNameRepository();
            for (int i = 0; i < _players.Length; i++)
            {
                if (!string.IsNullOrEmpty(_players[i].NameTextBox.Text))
                {
                    nameRepository.RemoveName(_players[i].NameTextBox.Text);
                }
            }

            for (int i = 0; i < _players.Length; i++)
            {
                if (string.IsNullOrEmpty(_players[i].NameTextBox.Text))
                {
                    _players[i].NameTextBox.Text = nameRepository.GetRandomName();
                    nameRepository.RemoveName(_players[i].NameTextBox.Text);
                }
            }
        }

        /// <summary>
        /// The Customizations array is read by position (0 hair, 1 nose, 2 beard, 3 clothes, 4
        /// helmet), the same order SaveSettings writes. A null or short array gives -1, which
        /// SetIndexById turns into a random pick. For example, {3, 7} selects hair id 3 and nose id
        /// 7, and the other three parts are random. Items must be assigned before SetIndexById,
        /// because it searches them.
        /// </summary>
        private void LoadSettings(PlayerInfo player, PlayerSettings playerSettings)
        {
            player.NameTextBox.Text = playerSettings.Name;
            player.Team = playerSettings.Team;
            player.Hair.Items = Game.CustomizationRepository.GetAllUnlocked(CustomizationType.Hair);
            player.Nose.Items = Game.CustomizationRepository.GetAllUnlocked(CustomizationType.Nose);
            player.Beard.Items = Game.CustomizationRepository.GetAllUnlocked(CustomizationType.Beard);
            player.Clothes.Items = Game.CustomizationRepository.GetAllUnlocked(CustomizationType.Clothes);
            player.Helmet.Items = Game.CustomizationRepository.GetAllUnlocked(CustomizationType.Helmet);
            player.Hair.SetIndexById(playerSettings.Customizations?.Length > 0 ? playerSettings.Customizations[0] : -1);
            player.Nose.SetIndexById(playerSettings.Customizations?.Length > 1 ? playerSettings.Customizations[1] : -1);
            player.Beard.SetIndexById(playerSettings.Customizations?.Length > 2 ? playerSettings.Customizations[2] : -1);
            player.Clothes.SetIndexById(playerSettings.Customizations?.Length > 3 ? playerSettings.Customizations[3] : -1);
            player.Helmet.SetIndexById(playerSettings.Customizations?.Length > 4 ? playerSettings.Customizations[4] : -1);
        }

        /// <summary>
        /// Copies every slot and the IP text into Game.Configuration before saving. A failure while
        /// saving is only written to the console, so the caller goes on with its scene change or
        /// connect.
        /// </summary>
        public void SaveSettings()
        {
            SaveSettings(_players[0], Game.Configuration.Players[0]);
            SaveSettings(_players[1], Game.Configuration.Players[1]);
            SaveSettings(_players[2], Game.Configuration.Players[2]);
            SaveSettings(_players[3], Game.Configuration.Players[3]);
            Game.Configuration.Network.IP = _ipAddressTextBox.Text;
            try
            {
                Configuration.Save(Game.Configuration);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Writes the selected item of each part, including parts that UpdateAllowedFlags currently
        /// disallows. A hidden part therefore keeps its choice.
        /// </summary>
        private void SaveSettings(PlayerInfo player, PlayerSettings playerSettings)
        {
            playerSettings.Name = player.NameTextBox.Text;
            playerSettings.Team = player.Team;
            playerSettings.Customizations = new int[]
            {
                player.Hair.SelectedItem.Id, 
                player.Nose.SelectedItem.Id, 
                player.Beard.SelectedItem.Id, 
                player.Clothes.SelectedItem.Id, 
                player.Helmet.SelectedItem.Id
            };
        }

        /// <summary>
        /// Resets all five flags to true every frame, then clears one only if the selected hair,
        /// nose or beard item lists that type in DisallowedTypes. Clothes and helmet are never
        /// cleared, and the hair, nose and beard items can only exclude each other. Example: a hair
        /// item whose DisallowedTypes holds Beard makes _isBeardAllowed false. The beard then
        /// leaves the preview and its button is disabled, but its selection stays.
        /// </summary>
        private void UpdateAllowedFlags()
        {
            _isHairAllowed = true;
            _isNoseAllowed = true;
            _isBeardAllowed = true;
            _isClothesAllowed = true;
            _isHelmetAllowed = true;

            var hairItem = SelectedPlayer.Hair.SelectedItem;
            var noseItem = SelectedPlayer.Nose.SelectedItem;
            var beardItem = SelectedPlayer.Beard.SelectedItem;

            if (hairItem.DisallowedTypes.Contains(CustomizationType.Nose)) _isNoseAllowed = false;
            if (hairItem.DisallowedTypes.Contains(CustomizationType.Beard)) _isBeardAllowed = false;

            if (noseItem.DisallowedTypes.Contains(CustomizationType.Hair)) _isHairAllowed = false;
            if (noseItem.DisallowedTypes.Contains(CustomizationType.Beard)) _isBeardAllowed = false;

            if (beardItem.DisallowedTypes.Contains(CustomizationType.Hair)) _isHairAllowed = false;
            if (beardItem.DisallowedTypes.Contains(CustomizationType.Nose)) _isNoseAllowed = false;
        }

        /// <summary>
        /// Builds the wanted parts in the fixed order hair, nose, beard, clothes, helmet. The
        /// caveman's list is replaced only when it differs, so an unchanged look is not rebuilt
        /// every frame. _items is then cleared for the next call.
        /// </summary>
        private void UpdateCavemanCustomization()
        {
            _caveman.SetTeam((byte)SelectedPlayer.Team);
            if (_isHairAllowed) _items.Add(SelectedPlayer.Hair.SelectedItem);
            if (_isNoseAllowed) _items.Add(SelectedPlayer.Nose.SelectedItem);
            if (_isBeardAllowed) _items.Add(SelectedPlayer.Beard.SelectedItem);
            if (_isClothesAllowed) _items.Add(SelectedPlayer.Clothes.SelectedItem);
            if (_isHelmetAllowed) _items.Add(SelectedPlayer.Helmet.SelectedItem);

            if (HasChanged())
            {
                _caveman.Customizations.Clear();
                _caveman.Customizations.AddRange(_items);
            }

            _items.Clear();
        }

        /// <summary>
        /// Compares count first, then each position by reference with !=. The same items in a
        /// different order count as a change.
        /// </summary>
        private bool HasChanged()
        {
            if (_items.Count != _caveman.Customizations.Count) return true;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i] != _caveman.Customizations[i]) return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the flags UpdateAllowedFlags set this frame. The helmet is shown on the preview
        /// only while the mouse is over the helmet button.
        /// </summary>
        private void UpdateCustomizationButtons()
        {
            _customizeHairButton.IsEnabled = _isHairAllowed;
            _customizeNoseButton.IsEnabled = _isNoseAllowed;
            _customizeBeardButton.IsEnabled = _isBeardAllowed;
            _customizeClothesButton.IsEnabled = _isClothesAllowed;
            _customizeHelmetButton.IsEnabled = _isHelmetAllowed;
            _caveman.HasHelmet = _customizeHelmetButton.IsMouseOver;
        }

        public override void Update(GameTime gameTime)
        {
            var inputState = InputState.GetState();
            var keyboardState = inputState.KeyboardState;
            var mouseState = inputState.MouseState;

            // The mouse position is converted through the ResolutionManager, so it matches the
            // 1280x720 coordinates used in Draw.
            _mousePosition = MouseHelper.GetPosition(mouseState, Game.ResolutionManager);

            // Left click moves a part forward and right click moves it back. Both wrap around
            // inside CustomizationInfo.
            if (_customizeHairButton.IsLeftClicked) SelectedPlayer.Hair.Next();
            if (_customizeHairButton.IsRightClicked) SelectedPlayer.Hair.Prev();
            if (_customizeNoseButton.IsLeftClicked) SelectedPlayer.Nose.Next();
            if (_customizeNoseButton.IsRightClicked) SelectedPlayer.Nose.Prev();
            if (_customizeBeardButton.IsLeftClicked) SelectedPlayer.Beard.Next();
            if (_customizeBeardButton.IsRightClicked) SelectedPlayer.Beard.Prev();
            if (_customizeClothesButton.IsLeftClicked) SelectedPlayer.Clothes.Next();
            if (_customizeClothesButton.IsRightClicked) SelectedPlayer.Clothes.Prev();
            if (_customizeHelmetButton.IsLeftClicked) SelectedPlayer.Helmet.Next();
            if (_customizeHelmetButton.IsRightClicked) SelectedPlayer.Helmet.Prev();

            // Team cycles through 0, 1 and 2. A left click on team 2 goes to 3 and wraps to 0, and
            // a right click on team 0 goes to -1 and wraps to 2. The caveman's team is set at once
            // so the preview changes in the same frame.
            if (_teamButton.IsLeftClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_move");
                SelectedPlayer.Team += 1;
                if (SelectedPlayer.Team > 2) SelectedPlayer.Team = 0;
                _caveman.SetTeam((byte)SelectedPlayer.Team);
                _caveman.Squeeze(300);
            }

            if (_teamButton.IsRightClicked)
            {
                MainGame.Instance.SoundManager.PlayCue("menu_move");
                SelectedPlayer.Team -= 1;
                if (SelectedPlayer.Team < 0) SelectedPlayer.Team = 2;
                _caveman.SetTeam((byte)SelectedPlayer.Team);
                _caveman.Squeeze(300);
            }

            // Order matters: the flags must be computed before the caveman and buttons read them.
            UpdateAllowedFlags();
            UpdateCavemanCustomization();
            UpdateCustomizationButtons();

            NodeTree.Update(World, gameTime);

            // Keeps the server list and the IP box exclusive. Focusing the IP box clears the list
            // selection. Otherwise a selected server deselects the IP box.
            if (_serverListBox.SelectedItem != null)
            {
                if (_ipAddressTextBox.IsFocused)
                {
                    _serverListBox.Select(null);
                }
                else
                {
                    _ipAddressTextBox.IsSelected = false;
                }
            }

            // Join is possible with either a selected server or a focused IP box, which are the
            // two targets the Join branch below handles.
            _joinButton.IsEnabled = _serverListBox.SelectedItem != null || _ipAddressTextBox.IsFocused;

            // The slot whose name text box is selected becomes the edited slot. If more than one
            // were selected, the highest index would win.
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].NameTextBox.IsSelected && _selectedPlayerIndex != i)
                {
                    _selectedPlayerIndex = i;
                }
            }

            var uiElement = FindMouseOver();
            // Shows the tooltip of the first hovered element in _uiElements order; nothing hovered
            // clears the text to null.
            _toolTipTextArea.Text = uiElement != null ? uiElement.ToolTip : null;

            _noServersTextArea.IsVisible = _lobby.Servers.Count == 0;

            // Back, Host and Join all save settings first, so edits in the lobby persist whichever
            // way the screen is left.
            if (_backButton.IsClicked || keyboardState.IsKeyPressedOnce(Keys.Escape))
            {
                SaveSettings();
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                Game.SceneManager.ChangeScene("TitleScene", new MeIsland.SceneTransitions.FadeSceneTransition(Game));
            }

            if (_hostButton.IsClicked)
            {
                SaveSettings();
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                Game.SceneManager.ChangeScene("HostScene", new MeIsland.SceneTransitions.FadeSceneTransition(Game));
            }

            if (_joinButton.IsClicked)
            {
                SaveSettings();
                MainGame.Instance.SoundManager.PlayCue("menu_select");
                // A selected ServerInfo takes priority. Without one, the typed IP is used with the
                // configured port. Joining does not change scene here; it waits for
                // ConnectionAccepted.
                var serverInfo = _serverListBox.SelectedItem as ServerInfo;
                if (serverInfo != null)
                {
                    _lobby.ConnectToServer(serverInfo);
                }
                else
                {
                    _lobby.ConnectToServer(_ipAddressTextBox.Text, Game.Configuration.Network.Port);
                }
            }

            // Polls the lobby last, after this frame's connect request has been issued.
            _lobby.Update(gameTime);
        }

        private UIElement FindMouseOver()
        {
            for (int i = 0; i < _uiElements.Count; i++)
            {
                if (_uiElements[i].IsMouseOver) return _uiElements[i];
            }

            return null;
        }

        public override void Draw(GameTime gameTime)
        {
            // The PrimitiveBatch is reset to BeginEnd each frame because DrawMessage switches it
            // to FillOnly.
            Game.PrimitiveBatch.TransformMatrix = Game.ResolutionManager.TransformMatrix;
            Game.PrimitiveBatch.RenderMode = PrimitiveBatchRenderMode.BeginEnd;
            // The caveman is hidden while the world is drawn with XnaSpriteBatch. It is drawn
            // alone with Game.SpriteBatch and then made visible again, so it is not drawn twice.
            _caveman.IsVisible = false;
            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);
            SpriteTree.Draw(World, Game.XnaSpriteBatch);
            Game.XnaSpriteBatch.End();

            _caveman.IsVisible = true;
            Game.SpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);
            SpriteTree.Draw(_caveman, Game.SpriteBatch);
            Game.SpriteBatch.End();

            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);
            DrawPlayerName(_caveman);

            // Anchors the version text to the bottom-right corner: position = (1280, 720) minus
            // the scaled text size.
            var infoSize = Globals.Font.MeasureString(_versionString)*Globals.FontScale;
            Game.XnaSpriteBatch.DrawString(
                Globals.Font,
                _versionString,
                new Vector2(1280f, 720f) - infoSize,
                Color.Gray,
                Globals.FontScale);
            Game.XnaSpriteBatch.End();

            // UI elements queue into the PrimitiveBatch, and Apply flushes them.
            for (int i = 0; i < _uiElements.Count; i++)
            {
                _uiElements[i].Draw(Game.PrimitiveBatch);
            }

            Game.PrimitiveBatch.Apply();

            // A server message takes priority over the "connecting" notice; only one overlay is
            // drawn per frame.
            if (_lobby.ServerMessage != null)
            {
                DrawMessage(_lobby.ServerMessage, Color.Red);
            }
            else if (_lobby.IsConnectingToServer)
            {
                DrawMessage("Connecting to server...", Color.White);
            }

            // The cursor is drawn last so it appears above the overlay. Its origin (4, 9) sets
            // which texture pixel sits on the mouse position, at 0.75 scale.
            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);
            Game.XnaSpriteBatch.Draw(
                Game.Cursor,
                _mousePosition,
                null,
                Color.White,
                0f,
                new Vector2(4f, 9f),
                0.75f,
                SpriteEffects.None,
                0f);
            Game.XnaSpriteBatch.End();
        }

        /// <summary>
        /// Draws the selected slot's name, trimmed to 140 by TrimString, with the marker 120 units
        /// above the caveman and the name 30 units higher. Team 0 uses the slot's own color from
        /// PlayerNameColors, team 1 uses Blue, and any higher team uses OrangeRed.
        /// </summary>
        private void DrawPlayerName(Caveman caveman)
        {
            var name = SpriteFontHelper.TrimString(Globals.Font, SelectedPlayer.NameTextBox.Text, 140);
            var position = caveman.Transform.WorldPosition;
            position.Y -= 120f;
            var color = Game.PlayerNameColors[_selectedPlayerIndex];

            if (SelectedPlayer.Team > 0)
            {
                color = SelectedPlayer.Team == 1 ? Color.Blue : Color.OrangeRed;
            }

            DrawShadowText(_arrowChar, position, color);
            position.Y -= 30f;
            DrawShadowText(name, position, color);
        }

        /// <summary>
        /// Centres the text on position at 1.5x the font scale. Example: a scaled size of (40, 20)
        /// starts the text at position minus (20, 10). The shadow is drawn first, offset by (1, 1),
        /// so the colored text lands on top of it.
        /// </summary>
        private void DrawShadowText(string text, Vector2 position, Color color)
        {
            var size = Globals.Font.MeasureString(text) * Globals.FontScale * 1.5f;
            position -= size * 0.5f;
            Game.XnaSpriteBatch.DrawString(
                Globals.Font,
                text,
                position + new Vector2(1),
                _fontShadow,
                Globals.FontScale * 1.5f);
            Game.XnaSpriteBatch.DrawString(Globals.Font, text, position, color, Globals.FontScale * 1.5f);
        }

        /// <summary>
        /// Darkens the whole 1280x720 screen with 80% black and flushes that fill before the text,
        /// so the message is drawn over it, centred at ((1280, 720) - size) / 2. RenderMode stays
        /// FillOnly until the next Draw resets it.
        /// </summary>
        private void DrawMessage(string message, Color color)
        {
            var overlayBrush = new PrimitiveBrush {FillColor = Color.Black * 0.8f};
            Game.PrimitiveBatch.RenderMode = PrimitiveBatchRenderMode.FillOnly;
            Game.PrimitiveBatch.DrawRectangle(new Rectangle(0, 0, 1280, 720), Vector2.Zero, overlayBrush);
            Game.PrimitiveBatch.Apply();

            var messageSize = Globals.Font.MeasureString(message)*Globals.FontScale;
            Game.XnaSpriteBatch.Begin(Game.ResolutionManager.TransformMatrix);
            Game.XnaSpriteBatch.DrawString(
                Globals.Font,
                message,
                (new Vector2(1280f, 720f) - messageSize)*0.5f,
                color,
                Globals.FontScale);
            Game.XnaSpriteBatch.End();
        }

        /// <summary>
        /// Cyclic choice over one part's unlocked items. SelectedItem indexes Items directly, so
        /// Items must be non-empty and SelectedIndex must stay within range.
        /// </summary>
        private class CustomizationInfo
        {
            public CustomizationItem[] Items;
            public int SelectedIndex;

            public CustomizationItem SelectedItem
            {
                get { return Items[SelectedIndex]; }
            }

            /// <summary>
            /// A negative id picks a random index from RandomHelper. An id that no item has falls
            /// back to index 0, and a matching id selects that item's position.
            /// </summary>
            public void SetIndexById(int id)
            {
                if (id < 0)
                {
                    SelectedIndex = MeIsland.Helpers.RandomHelper.GetInt(0, Items.Length);
                    return;
                }

                var item = Items.FirstOrDefault(i => i.Id == id);
                SelectedIndex = item != null ? Array.IndexOf(Items, item) : 0;
            }

            /// <summary>
            /// Wraps past the end: with 4 items, index 3 goes to 0. Prev mirrors this, going from 0
            /// to 3. Both play the menu move cue.
            /// </summary>
            public void Next()
            {
                MainGame.Instance.SoundManager.PlayCue("menu_move");
                SelectedIndex++;
                if (SelectedIndex > Items.Length - 1) SelectedIndex = 0;
            }

            public void Prev()
            {
                MainGame.Instance.SoundManager.PlayCue("menu_move");
                SelectedIndex--;
                if (SelectedIndex < 0) SelectedIndex = Items.Length - 1;
            }
        }

        /// <summary>
        /// One local slot. Team holds 0, 1 or 2 as cycled in Update, and the five parts are saved
        /// in the order hair, nose, beard, clothes, helmet.
        /// </summary>
        private class PlayerInfo
        {
            public int Team { get; set; }
            public CustomizationInfo Hair = new CustomizationInfo();
            public CustomizationInfo Nose = new CustomizationInfo();
            public CustomizationInfo Beard = new CustomizationInfo();
            public CustomizationInfo Clothes = new CustomizationInfo();
            public CustomizationInfo Helmet = new CustomizationInfo();
            public TextBox NameTextBox;
        }
    }
}
