/*
 * Paints into a width by height texture set on the renderer's shared material. Start fills the
 * texture with m_Back, and while the left mouse button is held, Update sets one pixel to
 * m_WriteColor.
 */
using UnityEngine;

public class PQWriter : MonoBehaviour
{

    private Material m_MaterialObj;
    public int width;
    public int height;

    private Texture2D tex;
    public Color m_WriteColor = new Color(0.5f, 0, 0.5f, 1);
    public Color m_Back = new Color(1, 1, 1, 1);


    // Use this for initialization
    void Start()
    {
        m_MaterialObj = this.GetComponent<Renderer>().sharedMaterial;
        // 创建一张同样大小的纹理， 给默认颜色和宽高像素
        tex = new Texture2D(width, height);
        //（3）赋给材质球 
        m_MaterialObj.mainTexture = tex;
        //（4）给纹理一个默认颜色，否则的话是透明的 ！！！
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tex.SetPixel(x, y, m_Back);
            }
        }
        tex.Apply();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Vector2 mouse_pos = Input.mousePosition;

            // Screen pixel coordinates are used directly as texture coordinates, without mapping
            // through the object. Apply uploads the texture on every frame the button is held.
            tex.SetPixel((int)mouse_pos.x, (int)mouse_pos.y, m_WriteColor);
            tex.Apply();
        }
    }
}
