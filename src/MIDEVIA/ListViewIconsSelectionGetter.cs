/*
 * Reports a ListViewIcons' SelectedIndex to data binding and re-reads it whenever the list raises
 * OnSelect.
 */
namespace MIDEVIA
{
	using Slash.Unity.DataBind.Foundation.Providers.Getters;
	using UIWidgets;
	using UnityEngine.Events;

	public class ListViewIconsSelectionGetter : ComponentSingleGetter<ListViewIcons, int>
	{
		protected override void AddListener(ListViewIcons target)
		{
			target.OnSelect.AddListener(OnSubmit);
		}

		protected override int GetValue(ListViewIcons target)
		{
			return target.SelectedIndex;
		}

		protected override void RemoveListener(ListViewIcons target)
		{
			target.OnSelect.RemoveListener(OnSubmit);
		}

		/// <summary>
		/// The event's index and item are unused; the reported value is whatever GetValue reads.
		/// </summary>
		private void OnSubmit(int i, ListViewItem item)
		{
			OnTargetValueChanged();
		}
	}
}
