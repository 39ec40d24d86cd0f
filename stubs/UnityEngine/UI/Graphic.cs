// Stand-in for UnityEngine.UI's graphics: Graphic, Image, RawImage (nothing is drawn but by Camera).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;

        public virtual void SetLayoutDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

        /// <summary>
        /// Enabling only marks the layout dirty. Unity's Graphic also registers with its canvas and
        /// marks its vertices and material dirty.
        /// </summary>
        protected override void OnEnable() => SetLayoutDirty();
        protected override void OnDisable() => SetLayoutDirty();
    }

    public class Image : Graphic, ILayoutElement
    {
        Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetLayoutDirty(); } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => m_Sprite == null ? 0 : m_Sprite.rect.width;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => m_Sprite == null ? 0 : m_Sprite.rect.height;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : Graphic
    {
        Texture m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetLayoutDirty(); } }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }
}
