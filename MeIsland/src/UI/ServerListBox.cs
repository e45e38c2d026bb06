/*
 * List box whose rows are built as ServerListBoxItem instances.
 */
using Microsoft.Xna.Framework;

namespace MeIsland.UI
{
	public class ServerListBox : ListBox
	{
		protected override ListBoxItem CreateListBoxItem()
		{
			return new ServerListBoxItem();
		}
	}
}
