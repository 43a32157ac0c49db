// Stand-in for TextMesh Pro (TMPro), not the library: a UI text with its colour.
namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : MonoBehaviour
    {
        public Color color = Color.white;
    }
}
