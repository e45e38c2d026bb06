/*
 * A player's name, team number and array of customization values.
 */
namespace MeIsland.Settings
{
    public class PlayerSettings
    {
        public string Name { get; set; }

        public int Team { get; set; }

        public int[] Customizations { get; set; }
    }
}
