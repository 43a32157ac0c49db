/*
 * Writes a bound int into a ListViewIcons' SelectedIndex, so the bound index decides which item is
 * selected.
 */
namespace MIDEVIA
{
	using Slash.Unity.DataBind.Core.Data;
	using Slash.Unity.DataBind.Foundation.Setters;
	using UIWidgets;
	using UnityEngine.Events;

	public class ListViewIconsSelectionSetter : ComponentSingleSetter<ListViewIcons, int>
	{
		protected override void OnValueChanged(int newValue)
		{
			Target.SelectedIndex = newValue;
		}
	}
}
