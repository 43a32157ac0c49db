/*
 * Fires the bound command when the pointer enters this UI element through IPointerEnterHandler;
 * the target needs no listeners, so both hooks stay empty.
 */
namespace MIDEVIA
{
	using Slash.Unity.DataBind.UI.Unity.Commands;
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class MouseEnterCommand : UnityEventCommandBase<MonoBehaviour>, IPointerEnterHandler
	{
		public void OnPointerEnter(PointerEventData eventData)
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
