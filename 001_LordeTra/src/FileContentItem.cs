/*
 * List entry for a file or folder that reports clicks through callBack. JPG entries ignore clicks.
 * Other types show their selection marker and then pass themselves to the callback. The click
 * listener is added in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FileContentItem : MonoBehaviour {
    public Text curName;
    public Image curImage;
	public FileType curFileType;

    public string dirPath;
    public int id;
    public Button button;
    public Image m_SelectImage;
    /// <summary>
    /// 点击回调
    /// </summary>
    public Action<FileContentItem> callBack;
    // Use this for initialization
    void Start () {
        button.onClick.AddListener(HandleItemClick);
    }
    void HandleItemClick()
    {
        // Clicks on JPG entries, or with no callback set, do nothing.
        if (callBack != null && curFileType != FileType.JPG)
        {
            if (!m_SelectImage.gameObject.activeSelf)
            {
                m_SelectImage.gameObject.SetActive(true);
            }
            callBack(this);
        }
    }

    private void OnDestroy()
    {
        this.button.onClick.RemoveListener(HandleItemClick);
    }

    public enum FileType{
    	PDF,JPG,DIR,PPT
    }
}
