using System;
using System.Collections;
using System.IO;
using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// One media item fanned out from a cup (child of the bundle prefab NormalCupRandomPrefab): a
// picture or a video. A tap opens it full screen over the canvas, the next tap puts it back.
public class PQMagicCup : MonoBehaviour, IPointerClickHandler
{
    public RawImage rawImage;
    public MediaPlayer mediaPlayer;
    public LineRenderer lineRenderer;

    private bool isVideo = false;
    private Vector2 normalPos;
    private Vector3 normalScale;

    public bool IsFullScreen { get; private set; }

    public void TweenPos(Vector2 endLocalPos, float duration)
    {
        (transform as RectTransform).DOAnchorPos(endLocalPos, duration);
    }

    public void LoadItem(string fullPath)
    {
        string ext = Path.GetExtension(fullPath);
        if (ext == ".mp4" || ext == ".avi")
        {
            isVideo = true;
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, fullPath, true);
        }
        else
        {
            StartCoroutine(LoadImage(fullPath));
        }
    }

    IEnumerator LoadImage(string fullPath)
    {
        WWW www = new WWW(new Uri(fullPath).AbsoluteUri);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            rawImage.texture = www.texture;
        }
        else
        {
            Debug.LogError("文件加载失败： " + fullPath + "    " + www.error);
        }
    }

    void Update()
    {
        if (isVideo)
        {
            rawImage.texture = mediaPlayer.TextureProducer.GetTexture();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        RectTransform rt = transform as RectTransform;
        IsFullScreen = !IsFullScreen;
        if (IsFullScreen)
        {
            normalPos = rt.anchoredPosition;
            normalScale = rt.localScale;
            // Centred on the canvas and scaled until its height is the canvas height.
            RectTransform canvasRect = GetComponentInParent<Canvas>().transform as RectTransform;
            float k = canvasRect.rect.height * canvasRect.lossyScale.y / (rt.rect.height * rt.lossyScale.y);
            rt.parent.SetAsLastSibling();
            rt.position = canvasRect.position;
            rt.localScale = normalScale * k;
        }
        else
        {
            rt.anchoredPosition = normalPos;
            rt.localScale = normalScale;
        }
    }
}
