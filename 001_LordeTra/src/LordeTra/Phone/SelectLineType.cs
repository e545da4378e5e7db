/*
 * Shows one of a serialized set of sprites on this object's Image, chosen by index, and resizes
 * the Image to that sprite's native size; the Image component is looked up lazily and cached on
 * first use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordeTra.Phone
{
    public class SelectLineType : MonoBehaviour
    {

        [SerializeField]
        Sprite[] images;

        [HideInInspector]
        public RectTransform rectTransform;
        /// <summary>
        /// 展示界面的索引（0：海上生活界面，1：入海印象界面，2：考试界面）
        /// </summary>
        private int showIndex;


        Image m_Image;

        public Image image
        {
            get
            {
                // Cached after the first GetComponent call, so later accesses skip the lookup.
                if (m_Image == null)
                {
                    m_Image = GetComponent<Image>();
                }

                return m_Image;
            }
        }

        void Awake()
        {
            rectTransform = transform as RectTransform;
        }

        /// <summary>
        /// id must be a valid index into images, otherwise an IndexOutOfRangeException is thrown
        /// after showIndex is already updated.
        /// </summary>
        public void ChangeShowSprite(int id)
        {
            showIndex = id;
            image.sprite = images[showIndex];
            image.SetNativeSize();
        }
    }
}
