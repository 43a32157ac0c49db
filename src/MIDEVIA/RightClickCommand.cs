/*
 * Turns right clicks on a Button into the data-bound command. GetEvent supplies the RightClick
 * event instead of a Button event, and OnPointerClick raises it only for the right mouse button,
 * so left clicks are ignored here.
 */
namespace MIDEVIA
{
	using Slash.Unity.DataBind.UI.Unity.Commands;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	[AddComponentMenu("Data Bind/UnityUI/Commands/Right Click Command (Unity)")]
	public class RightClickCommand : UnityEventCommand<Button>, IPointerClickHandler
	{
		public UnityEvent RightClick = new UnityEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				RightClick.Invoke();
			}
		}

		protected override UnityEvent GetEvent(Button target)
		{
			return RightClick;
		}
	}
}
