/*
 * Fires the bound command when the pointer leaves this UI element through IPointerExitHandler; the
 * target needs no listeners, so both hooks stay empty.
 */
namespace MIDEVIA
{
	using Slash.Unity.DataBind.UI.Unity.Commands;
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class MouseExitCommand : UnityEventCommandBase<MonoBehaviour>, IPointerExitHandler
	{
		public void OnPointerExit(PointerEventData eventData)
		{
			this.OnEvent();
		}

		protected override void RegisterListeners(MonoBehaviour target)
		{
		}

		protected override void RemoveListeners(MonoBehaviour target)
		{
		}
	}
}
