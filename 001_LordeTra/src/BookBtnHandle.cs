/*
 * Drives the book scene's side panel and background. Start wires the two buttons and registers
 * callbacks with MegaBookMgr, which let it cycle the background, force the panel open and show or
 * hide the PDF tip. The open button toggles the external panel and swaps its label and sprite:
 * index 1 of openBtnSprites for open and 0 for closed, so that array needs two entries.
 */
using UnityEngine;
using UnityEngine.UI;
using LordeTra;

public class BookBtnHandle : MonoBehaviour {
    public Button Go_Back_Btn;
    public Button Open_Btn;
    public Text btn_Tip;
    public RectTransform m_TopCanvas;
    public Text pdfTextTip;
    public Image m_BackgroundImage;
    public Sprite[] m_bgSprites;
    public MegaBookBuilder builder;
    public GameObject externalPanle;
    public Sprite[] openBtnSprites;
    private int curBackIndex = 0;
    private void Start()
    {
        Go_Back_Btn.onClick.AddListener(HandleBack);
        Open_Btn.onClick.AddListener(HandleOpen);
        SingletonClass<MegaBookMgr>._Instance.RegisterCallBack(ChangeBackImage, HandleForceOpen);
        SingletonClass<MegaBookMgr>._Instance.ResgisterPdfCallback(ChangePdfEnable);
        // The PDF tip starts hidden until MegaBookMgr reports a state through ChangePdfEnable.
        pdfTextTip.enabled = false;
    }
    private void ChangePdfEnable(bool state)
    {
        pdfTextTip.enabled = state;
    }

    void ChangeBackImage()
    {
        // The index advances before it is used and wraps to 0 at the array length, so with three
        // sprites successive calls show 1, 2, 0, 1.
        curBackIndex++;
        if (curBackIndex == m_bgSprites.Length)
        {
            curBackIndex = 0;
        }
        m_BackgroundImage.sprite = m_bgSprites[curBackIndex];

    }
    void HandleBack()
    {
        SingletonClass<DeskTagMgr>._Instance.LoadSceneByTag(DeskTagMgr.TagType.OceanTag);
    }

    void HandleOpen()
    {
        if (!externalPanle.activeSelf)
        {
            //打开面板
            externalPanle.SetActive(true);
            btn_Tip.text = "Close";
            Open_Btn.GetComponent<Image>().sprite = openBtnSprites[1];

        }
        else
        {
            //关闭面板
            externalPanle.SetActive(false);
            btn_Tip.text = "Open";
            Open_Btn.GetComponent<Image>().sprite = openBtnSprites[0];
        }
    }

    void HandleForceOpen() {
        // Unlike HandleOpen, this never closes the panel; a panel that is already open is left as
        // it is.
        if (externalPanle.activeSelf) {
            return;
        }
        externalPanle.SetActive(true);
        btn_Tip.text = "Close";
        Open_Btn.GetComponent<Image>().sprite = openBtnSprites[1];
    }
    public void HandleLoadImages()
    {
        FileBrowser.OpenFileExplorImages(builder);
    }

    public void HandleLoadPdf()
    {
        FileBrowser.OpenFileExplorDoc(builder);
    }
    /// <summary>
    /// Listeners are added in Start, once, and removed when the panel is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Go_Back_Btn.onClick.RemoveListener(HandleBack);
        Open_Btn.onClick.RemoveListener(HandleOpen);
    }
}
