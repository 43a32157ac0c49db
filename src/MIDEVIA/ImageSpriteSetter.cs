/*
 * Sets an Image's sprite and hides the image by setting alpha to 0 while the sprite is null,
 * restoring the remembered alpha once a sprite arrives.
 */
namespace MIDEVIA
{
	using Slash.Unity.DataBind.Foundation.Setters;
	using UnityEngine;
	using UnityEngine.UI;

	public class ImageSpriteSetter : ComponentSingleSetter<Image, Sprite>
	{
		/// <summary>
		/// Starts at 1, so an image that starts with alpha 0 becomes opaque on its first sprite.
		/// </summary>
		private float alpha = 1;

		protected override void OnValueChanged(Sprite newValue)
		{
			Target.sprite = newValue;

			Color color = Target.color;
			if (newValue == null && color.a != 0)
			{
				alpha = color.a;
				Target.color = new Color(color.r, color.g, color.b, 0);
			}
			else if (newValue != null)
			{
				if (color.a == 0)
				{
					Target.color = new Color(color.r, color.g, color.b, alpha);
				}
			}
		}
	}
}
