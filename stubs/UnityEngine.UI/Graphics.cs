// Stand-in for the engine's UI graphics (UnityEngine.UI: Graphic, Image, Text): keep colour, material and text; draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public bool raycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        private static Material s_DefaultMaterial;

        /// <summary>The one material shared by every graphic that has none of its own.</summary>
        public virtual Material defaultMaterial => s_DefaultMaterial ??= new Material((Shader)null);

        /// <summary>The material drawn with: the one set, else the shared default.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => m_Material = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public float fillAmount = 1f;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public Font font;
        public int fontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }
}
