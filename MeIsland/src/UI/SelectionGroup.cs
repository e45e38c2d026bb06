/*
 * Keeps at most one child element selected at a time; TextBox routes clicks here when its parent
 * is a SelectionGroup, and the group draws nothing.
 */
using Bismuth.Framework.Primitives;

namespace MeIsland.UI
{
	public class SelectionGroup : UIElement
	{
		public UIElement SelectedElement { get; private set; }

		internal void Select(UIElement element)
		{
			// Unselect if able
			if (SelectedElement != null)
			{
				SelectedElement.IsSelected = false;
			}

			// Set
			SelectedElement = element;

			// Select if able
			if (SelectedElement != null)
			{
				SelectedElement.IsSelected = true;
			}
		}

		public override void Draw(PrimitiveBatch primitiveBatch)
		{
			// Nothing
		}
	}
}
