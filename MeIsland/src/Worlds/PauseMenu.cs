/*
 * Drives the pause overlay of a battle. LoadContent looks up the buttons, text areas, sprites and
 * animations by name, and it must run before Initialize and Update, which use those fields. Show
 * and Hide reset the menu and start the enter or leave animation. Update ignores input while
 * either animation plays, then handles the menu either by mouse or by the menu input's Up, Down,
 * Enter and Back: resume, open the rules submenu to start a new match, or return to the lobby.
 * Tooltips and the selection highlight are refreshed every frame.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MeIsland.Actors.Weapons;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Sprites;
using MeIsland.UI;
using MeIsland.Net;
using MeIsland.Repositories;

namespace MeIsland.Worlds
{
	public class PauseMenu : World, ILoadContent
	{
		readonly List<UIElement> _uiElements = new List<UIElement>();
		/// <summary>
		/// Indexed by SelectedIndex: 0 Resume, 1 StartNewMatch, 2 Quit, 3 RageQuit. Both the mouse
		/// branch and the keyboard branch of Update rely on this order.
		/// </summary>
		UI.Button[] _buttons = new UI.Button[4];
		INode _selection;
		UI.Button _backButton;
		UI.Button _goButton;

		RulesMenu _rulesMenu;

		UI.TextArea _myIp;
		UI.TextArea _myIpShadow;
		UI.TextArea _toolTip;
		UI.TextArea _toolTipShadow;

		public MainGame Game { get; set; }

		public int SelectedIndex { get; set; }

		Sprite _leatherSmall;
		Sprite _leatherBig;
		public Sprite Shadow { get; set; }

		Sprite _cursor;
		bool _isClient;
		/// <summary>
		/// True while the mouse drives the menu, false while directional input does. It decides
		/// whether the cursor, the hover highlight or the keyboard selection is active.
		/// </summary>
		bool _isMouseMode;
		Animation _enterAnimation;
		Animation _leaveAnimation;
		Animation _selectionAnimation;

		public virtual void LoadContent(IContentManager contentManager)
		{
			NodeTree.FindAll<UIElement>(this, _uiElements);

			_myIp = NodeTree.Find<UI.TextArea>(this, "MyIp");
			_myIpShadow = NodeTree.Find<UI.TextArea>(this, "MyIpShadow");

			_toolTip = NodeTree.Find<UI.TextArea>(this, "ToolTip");
			_toolTipShadow = NodeTree.Find<UI.TextArea>(this, "ToolTipShadow");

			_selection = NodeTree.Find(this, "Selection");

			_buttons[0] = NodeTree.Find<UI.Button>(this, "Resume");
			_buttons[1] = NodeTree.Find<UI.Button>(this, "StartNewMatch");
			_buttons[2] = NodeTree.Find<UI.Button>(this, "Quit");
			_buttons[3] = NodeTree.Find<UI.Button>(this, "RageQuit");

			_backButton = NodeTree.Find<UI.Button>(this, "Back");
			_goButton = NodeTree.Find<UI.Button>(this, "GO");

			_rulesMenu = NodeTree.Find<RulesMenu>(this, "RulesMenu_Ref");

			_leatherSmall = NodeTree.Find<Sprite>(this, "LeatherSmall");
			_leatherBig = NodeTree.Find<Sprite>(this, "LeatherBig");

			_cursor = NodeTree.Find<Sprite>(this, "Cursor");

			_cursor.IsVisible = true;

			Color shadowColor = Color.Black * 0.7f;

			// The shadow is a copy of the small leather, tinted 70% black and offset 16 pixels.
			// Update re-pins it to the small leather every frame, and ShowNewMatch and
			// HideNewMatch resize it.
			Shadow = (Sprite)NodeTree.Find(this, "LeatherSmall").Clone();
			Shadow.Color = shadowColor;
			Shadow.Transform.Position += new Vector2(16);

			_enterAnimation = contentManager.Load<Animation>("Animations/MenuEnter");
			_enterAnimation.Bind(this);

			_leaveAnimation = contentManager.Load<Animation>("Animations/MenuLeave");
			_leaveAnimation.Bind(this);

			_selectionAnimation = contentManager.Load<Animation>("Animations/MenuSelection");
			_selectionAnimation.Bind(this);
			_selectionAnimation.Play();
		}

		public override void Initialize()
		{
			_myIpShadow.Text = _myIp.Text = "ME IP: " + GetMyIP();

			// A client cannot start a new match, so button 1 is disabled here, and the keyboard
			// navigation in Update skips index 1.
			_isClient = Game.BattleScene.NetworkGame is ClientGame;
			if(_isClient)
			{
				_buttons[1].IsEnabled = false;
			}
		}

		public void Show()
		{
			IsVisible = true;
			SelectedIndex = 0;
			_toolTipShadow.Text = _toolTip.Text = null;
			_selection.IsVisible = false;

			for(int i = 0; i < _buttons.Length; i++) _buttons[i].IsSelected = false;

			_isMouseMode = false;

			// Parking the mouse at the origin keeps Update in directional mode until the mouse
			// actually moves.
			Mouse.SetPosition(0,0);

			_enterAnimation.Reset();
			_enterAnimation.Play();
		}

		public void Hide()
		{
			// IsVisible stays true so the leave animation can be seen; Update clears it once that
			// animation has stopped.
			IsVisible = true;
			SelectedIndex = 0;
			_toolTipShadow.Text = _toolTip.Text = null;
			_selection.IsVisible = false;

			for(int i = 0; i < _buttons.Length; i++) _buttons[i].IsSelected = false;

			_isMouseMode = false;

			Mouse.SetPosition(0, 0);

			_leaveAnimation.Reset();
			_leaveAnimation.Play();
		}

		void ShowNewMatch()
		{
			_leatherSmall.IsVisible = false;
			_rulesMenu.IsVisible = true;
			Shadow.Transform.Scale = _leatherBig.Transform.Scale;
		}

		void HideNewMatch()
		{
			_rulesMenu.IsVisible = false;
			_leatherSmall.IsVisible = true;
			Shadow.Transform.Scale = _leatherSmall.Transform.Scale;
		}

		public override void Update(GameTime gameTime)
		{
			MouseState mouseState = Mouse.GetState();
			_cursor.Transform.Position = Common.MouseHelper.GetPosition(mouseState, Game.ResolutionManager);
			_cursor.IsVisible = _isMouseMode;

			_enterAnimation.Update(gameTime);
			_leaveAnimation.Update(gameTime);
			_selectionAnimation.Update(gameTime);

			Shadow.Transform.Position = _leatherSmall.Transform.Position + new Vector2(16);

			// No input is handled while either animation runs, though the cursor and the shadow
			// above still track every frame.
			if (_enterAnimation.State == AnimationState.Playing)
			{
				return;
			}

			if (_leaveAnimation.State == AnimationState.Playing)
			{
				return;
			}

			// A stopped leave animation is what finally hides the menu. It is reset so this check
			// does not hide the menu again.
			if (_leaveAnimation.State == AnimationState.Stopped)
			{
				IsVisible = false;
				_leaveAnimation.Reset();

				return;
			}

			if(!_isMouseMode)
			{
				// Both coordinates must be non-zero, so a mouse moved only along one edge, for
				// example to (0, 50), does not switch modes. On switching, the pointer jumps onto
				// the selected button so hover matches the keyboard selection.
				if(mouseState.X != 0 && mouseState.Y != 0)
				{
					Common.MouseHelper.SetPosition(_buttons[SelectedIndex].Transform.WorldPosition, Game.ResolutionManager);
					_isMouseMode = true;

				}
			}

			// Directional input returns to keyboard mode and parks the mouse at the origin again,
			// so the check above waits for fresh mouse movement.
			if (_isMouseMode && Game.MenuInput.Up.IsPressedOnce || Game.MenuInput.Down.IsPressedOnce)
			{
				Mouse.SetPosition(0, 0);
				_isMouseMode = false;
			}

			if (_rulesMenu.IsVisible)
			{
				if (_backButton.IsClicked || Game.MenuInput.Back.IsPressedOnce)
				{
					MainGame.Instance.SoundManager.PlayCue("menu_select");

					HideNewMatch();
				}
				else if(_goButton.IsClicked || Game.MenuInput.Enter.IsPressedOnce)
				{
					MainGame.Instance.SoundManager.PlayCue("menu_select");

					// Before the menu closes, the small leather is moved to y -200 and its shadow
					// follows it.
					Vector2 pos = _leatherSmall.Transform.Position;
					pos.Y = -200;
					_leatherSmall.Transform.Position = pos;

					Shadow.Transform.Position = _leatherSmall.Transform.Position + new Vector2(16);

					HideNewMatch();
					IsVisible = false;

					// Settings are saved before NewMatch, so Configuration.Rules.WorldId already
					// holds the world chosen in the rules menu when the next line reads it.
					_rulesMenu.SaveSettings();

					Game.BattleScene.NetworkGame.NewMatch((byte)Game.Configuration.Rules.WorldId, 3);
					Game.BattleScene.NetworkGame.End();
				}
			}
			else
			{
				if (_isMouseMode)
				{
					if(_buttons[0].IsClicked || Game.MenuInput.Back.IsPressedOnce)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_select");
						Hide();
						return;
					}
					else if(_buttons[1].IsClicked)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_select");
						ShowNewMatch();
					}
					else if(_buttons[2].IsClicked)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_select");
						Game.GotoLobby();
					}
					else if(_buttons[3].IsClicked)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_select");
						MainGame.Instance.SoundManager.PlayCue("menu_rwaarg");
						Game.GotoLobby();
					}

					_selection.IsVisible = false;

					// The highlight ends on the last enabled button under the cursor. A disabled
					// button, such as a client's new-match button, is never highlighted or
					// selected, though hovering it still plays the move sound.
					for (int i = 0; i < _buttons.Length; i++)
					{
						var button = _buttons[i];

						if (button.IsMouseOver && button.IsEnabled)
						{
							_selection.IsVisible = true;
							_selection.Transform.Position = button.Transform.Position;
							SelectedIndex = i;
						}
						if (button.DidMouseEnter)
						{
							MainGame.Instance.SoundManager.PlayCue("menu_move");
						}
					}
				}
				else
				{
					if(Game.MenuInput.Up.IsPressedOnce)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_move");
						SelectedIndex--;
						// Clients hop over the disabled index 1: from 2, Up gives 1 and then 0;
						// from 0, Down gives 1 and then 2.
						if (SelectedIndex == 1 && _isClient) SelectedIndex--;
					}
					else if(Game.MenuInput.Down.IsPressedOnce)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_move");
						SelectedIndex++;
						if (SelectedIndex == 1 && _isClient) SelectedIndex++;
					}
					else if(Game.MenuInput.Back.IsPressedOnce)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_select");
						Hide();
						return;
					}
					else if(Game.MenuInput.Enter.IsPressedOnce)
					{
						MainGame.Instance.SoundManager.PlayCue("menu_select");
						if (SelectedIndex == 0)
						{
							Hide();
							return;
						}
						else if (SelectedIndex == 1)
						{
							ShowNewMatch();
						}
						else if (SelectedIndex == 2)
						{
							Game.GotoLobby();
						}
						else if (SelectedIndex == 3)
						{
							MainGame.Instance.SoundManager.PlayCue("menu_rwaarg");
							Game.GotoLobby();
						}
					}
			
					// Wrap around after any skip: Up from 0 gives -1, which becomes 3; Down from 3
					// gives 4, which becomes 0.
					if(SelectedIndex < 0)
					{
						SelectedIndex = _buttons.Length-1;
					}
					if(SelectedIndex > _buttons.Length-1)
					{
						SelectedIndex = 0;
					}

					_selection.IsVisible = true;
					_selection.Transform.Position = _buttons[SelectedIndex].Transform.Position;
				}
			
				for(int i = 0; i < _buttons.Length; i++)
				{
					// The selected look shows only in directional mode; in mouse mode only the
					// hover highlight above marks a button.
					_buttons[i].IsSelected = i == SelectedIndex && !_isMouseMode;
				}
			}

			// The tooltip comes from the visible element under the pointer in mouse mode. In
			// directional mode it comes from the selected button while the small leather shows,
			// and it is cleared while the rules submenu has replaced the leather.
			if(_isMouseMode)
			{
				UIElement uiElement = FindMouseOver();

				if(uiElement != null)
				{
					_toolTipShadow.Text = _toolTip.Text = uiElement.ToolTip;
				}
				else
				{
					_toolTipShadow.Text = _toolTip.Text = null;
				}
			}
			else if(_leatherSmall.IsVisible)
			{
				_toolTipShadow.Text = _toolTip.Text = _buttons[SelectedIndex].ToolTip;
			}
			else
			{
				_toolTipShadow.Text = _toolTip.Text = null;
			}
		}

		public void DrawLeather(GameTime gameTime, Matrix transformMatrix)
		{
			// The big leather is drawn only while the rules submenu is open.
			if (_rulesMenu.IsVisible)
			{
				Game.XnaSpriteBatch.Begin(transformMatrix);
				_leatherBig.Draw(Game.XnaSpriteBatch);
				Game.XnaSpriteBatch.End();
			}	
		}

		string GetMyIP()
		{
			// Returns the first IPv4 address in the local host's DNS entry, or an empty string
			// when it has none.
			IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
			foreach (IPAddress ip in host.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					return ip.ToString();
				}
			}
			return string.Empty;
		}

		UI.UIElement FindMouseOver()
		{
			for(int i = 0; i < _uiElements.Count; i++)
			{
				// Returns the first element, in _uiElements order, that is both hovered and
				// visible through all of its ancestors.
				if(_uiElements[i].IsMouseOver && WorldIsVisible(_uiElements[i]))
				{
					return _uiElements[i];
				}
			}

			return null;
		}

		bool WorldIsVisible(INode node)
		{
			// A node counts as visible only if it and every ancestor up to the root are visible.
			if (!node.IsVisible)
				return false;

			if (node.Parent == null)
				return true;

			return WorldIsVisible(node.Parent);
		}
	}
}
