/*
 * Edits match and server settings. LoadContent finds the controls and fills the world list from
 * the world repository, plus fixed choices of two rule types and four default weapons, then copies
 * the current configuration into the controls. SaveSettings writes the controls back into the
 * configuration and tries to persist it; the pause menu calls it before starting a new match. Each
 * update shows the selected world's preview and description.
 */
namespace MeIsland.Worlds
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using Bismuth.Framework;
	using Bismuth.Framework.Content;
	using Bismuth.Framework.GameObjects;
	using Bismuth.Framework.SceneGraph;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Input;
	using MeIsland.Rules;
	using MeIsland.Actors.Weapons;
	using MeIsland.UI;
	using MeIsland.Repositories;
	using Bismuth.Framework.Sprites;

	public class RulesMenu : World, ILoadContent
	{
		readonly List<UIElement> _uiElements = new List<UIElement>();

		ListBox _worldListBox;

		TextBox _serverNameTextBox;
		TextBox _winningScoreTextBox;
		TextBox _roundTimeTextBox;
		TextBox _maxPlayersTextBox;
		CheckBox _isTeamsCheckBox;
		TextBox _aiPlayersTextBox;
		ListBox _gameRulesListBox;
		ListBox _defaultWeaponListBox;

		Sprite _selectedWorldPreview;
		TextArea _selectedWorldDescription;

		public MainGame Game { get; set; }

		public virtual void LoadContent(IContentManager contentManager)
		{
			Game = MainGame.Instance;
			NodeTree.FindAll<UIElement>(this, _uiElements);

			_serverNameTextBox = NodeTree.Find<TextBox>(this, "ServerNameTextBox");

			_winningScoreTextBox = NodeTree.Find<TextBox>(this, "WinningScoreTextBox");

			_roundTimeTextBox = NodeTree.Find<TextBox>(this, "RoundTimeTextBox");

			_maxPlayersTextBox = NodeTree.Find<TextBox>(this, "MaxPlayersTextBox");

			_aiPlayersTextBox = NodeTree.Find<TextBox>(this, "AIPlayersTextBox");

			_isTeamsCheckBox = NodeTree.Find<CheckBox>(this, "IsTeamsCheckBox");

			_worldListBox = NodeTree.Find<ListBox>(this, "WorldListBox");


			_gameRulesListBox = NodeTree.Find<ListBox>(this, "GameRulesListBox");

			_defaultWeaponListBox = NodeTree.Find<ListBox>(this, "DefaultWeaponListBox");

			_selectedWorldPreview = NodeTree.Find<Sprite>(this, "SelectedWorldPreview");

			_selectedWorldDescription = NodeTree.Find<TextArea>(this, "SelectedWorldDescription");
	
			WorldInfo[] worlds = Game.WorldRepository.Get();

			for(int i = 0; i< worlds.Length;i++)
			{
				_worldListBox.AddItem(worlds[i]);			
			}
			
			_gameRulesListBox.AddItem(new GameRulesInfo(GameRulesType.MeIsland));
			_gameRulesListBox.AddItem(new GameRulesInfo(GameRulesType.TurboElimination));
			_defaultWeaponListBox.AddItem(new WeaponInfo((byte)WeaponType.Club));
			_defaultWeaponListBox.AddItem(new WeaponInfo((byte)WeaponType.AutoChargeClub));
			_defaultWeaponListBox.AddItem(new WeaponInfo((byte)WeaponType.Hammer));
			_defaultWeaponListBox.AddItem(new WeaponInfo((byte)WeaponType.Boomerang));

			// Settings load only after the lists are filled, so the configured values have items
			// to be selected against.
			LoadSettings();
		}

		public void LoadSettings()
		{
			_serverNameTextBox.Text = Game.Configuration.Network.ServerName;
			_gameRulesListBox.SelectedItem = new GameRulesInfo(Game.Configuration.Rules.GameType);
			_defaultWeaponListBox.SelectedItem = new WeaponInfo(Game.Configuration.Rules.DefaultWeapon);
			_maxPlayersTextBox.Text = Game.Configuration.Rules.MaxPlayers.ToString();
			_aiPlayersTextBox.Text = Game.Configuration.Rules.AIPlayers.ToString();
			_winningScoreTextBox.Text = Game.Configuration.Rules.WinningScore.ToString();
			_roundTimeTextBox.Text = Game.Configuration.Rules.Time.ToString();
			_isTeamsCheckBox.IsChecked = Game.Configuration.Rules.IsTeamGame;
			_worldListBox.SelectedItem = Game.WorldRepository.Get((byte)Game.Configuration.Rules.WorldId);
		}

		public void SaveSettings()
		{
			Game.Configuration.Network.ServerName = _serverNameTextBox.Text;
			// These casts require a rules item and a weapon item to be selected.
			Game.Configuration.Rules.GameType = ((GameRulesInfo)_gameRulesListBox.SelectedItem).Type;
			Game.Configuration.Rules.DefaultWeapon = ((WeaponInfo)_defaultWeaponListBox.SelectedItem).Id;
			Game.Configuration.Rules.MaxPlayers = TryParse(_maxPlayersTextBox.Text, Game.Configuration.Rules.MaxPlayers);
			Game.Configuration.Rules.AIPlayers = TryParse(_aiPlayersTextBox.Text, Game.Configuration.Rules.AIPlayers);
			Game.Configuration.Rules.WinningScore = TryParse(_winningScoreTextBox.Text, Game.Configuration.Rules.WinningScore);
			Game.Configuration.Rules.Time = TryParse(_roundTimeTextBox.Text, Game.Configuration.Rules.Time);
			Game.Configuration.Rules.IsTeamGame = _isTeamsCheckBox.IsChecked;
				
			// When no world is selected, the configured WorldId is left unchanged.
			WorldInfo world = _worldListBox.SelectedItem as WorldInfo;
			if (world != null)
			{ 
				Game.Configuration.Rules.WorldId = world.Id;
			}

			// A failed save is only written to the console; the in-memory configuration keeps the
			// new values either way.
			try
			{
				Settings.Configuration.Save(Game.Configuration);
			}
			catch (Exception e)
			{ 
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Blank text yields 0, not the default, while unparseable text keeps the current value.
		/// Example: "" gives 0, "12" gives 12, and "abc" leaves MaxPlayers as it was.
		/// </summary>
		int TryParse(string s, int defaultValue)
		{
			if (string.IsNullOrWhiteSpace(s))
				return 0;

			int result;
			if (int.TryParse(s, out result))
				return result;

			return defaultValue;
		}

		public override void Update(GameTime gameTime)
		{
			// The cast needs a selected world; LoadSettings selects the configured one from the
			// repository.
			WorldInfo world = (WorldInfo)_worldListBox.SelectedItem;
			_selectedWorldPreview.Texture = world.Preview;
			_selectedWorldDescription.Text = world.Description;
		}
	}
}
