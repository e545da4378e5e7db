/*
 * Produces a QR image and shows it on this object's RawImage, always by first writing a file to
 * codePath and then loading that file back. The image is either generated locally with ZXing, with
 * an icon drawn over its centre, or fetched as bytes from a remote service after an access token
 * is obtained. Each coroutine runs on HttpManager.me, so generation and loading continue even
 * while this GameObject is inactive; showImageByPath activates it on success. codePath must be set
 * before any coroutine writes or reads it.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LordeTra.Phone;
using ZXing.Common;
using System.Collections.Generic;
using UnityEngine.Networking;
using ZXing;

public class QRCode : MonoBehaviour
{
    private RawImage rawImage;
    private const string wx_appid = "https://open.weixin.qq.com/sns/getexpappinfo?appid=YOUR_WX_APP_ID&path=pages/index/index.html?";
    private const string h5_code = "https://qrsvc.example:3394/";

    /// <summary>
    /// Last serial number received; genEvent is raised only when a different, non-empty value
    /// arrives.
    /// </summary>
    private string m_serialNum;

    public Texture2D icon;
    private bool genEvent;

    private string codePath;
    /// <summary>
    /// Texture currently on the RawImage; destroyed before a replacement is assigned, so textures
    /// do not pile up.
    /// </summary>
    private Texture2D shownCode;


    public void GenerateQRBySerialNum(string serinalNum)
    {
        if (string.IsNullOrEmpty(m_serialNum) || m_serialNum != serinalNum)
        {
            m_serialNum = serinalNum;
            genEvent = true;
        }
    }

    /// <summary>
    /// Encodes content as UTF-8 with high error correction and a one-module margin. It paints black
    /// and white pixels, overwrites a centred square with the icon, saves the result as JPG to
    /// codePath, and then shows it. Yielding until end of frame splits the work over several
    /// frames.
    /// </summary>
    private System.Collections.IEnumerator GenerateQRImage(string content, int width, int height, Texture2D centerIcon)
    {
        Debug.Log(string.Format("生成{0}X{1}的二维码", width, height));
        MultiFormatWriter writer = new MultiFormatWriter();
        Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
        hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
        hints.Add(EncodeHintType.MARGIN, 1);//设置白边
        hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
        BitMatrix bitMatrix = writer.encode(content, BarcodeFormat.QR_CODE, width, height, hints);


        yield return new WaitForEndOfFrame();

        int w = bitMatrix.Width;
        int h = bitMatrix.Height;
        Texture2D texture = new Texture2D(w, h);

        //先生成一个二维码
        for (int x = 0; x < h; x++)
        {
            for (int y = 0; y < w; y++)
            {
                if (bitMatrix[x, y])
                {
                    texture.SetPixel(y, x, Color.black);
                }
                else
                {
                    texture.SetPixel(y, x, Color.white);
                }
            }
        }

        yield return new WaitForEndOfFrame();
        //再向里面填充图片
        int halfWidth = texture.width / 2;
        int halfHeight = texture.height / 2;
        // Example: a 330-pixel texture and a 60-pixel icon give halves 165 and 30, so column 140
        // has offset -25, which falls inside the square and samples icon column 5.
        int halfWidthOfIcon = centerIcon.width / 2;
        int halfHeightOfIcon = centerIcon.height / 2;
        int centerOffsetX = 0;
        int centerOffsetY = 0;

        for (int i = 0; i < h; i++)
        {
            for (int j = 0; j < w; j++)
            {
                centerOffsetX = i - halfWidth;
                centerOffsetY = j - halfHeight;
                if (Mathf.Abs(centerOffsetX) <= halfWidthOfIcon && Mathf.Abs(centerOffsetY) <= halfHeightOfIcon)
                {
                    texture.SetPixel(i, j, centerIcon.GetPixel(centerOffsetX + halfWidthOfIcon, centerOffsetY + halfHeightOfIcon));
                }
            }
        }
        texture.Apply();
        byte[] bytes = texture.EncodeToJPG();
        // The in-memory texture is discarded; the displayed copy comes from reloading the file.
        UnityEngine.Object.Destroy(texture);
        File.WriteAllBytes(codePath, bytes);
        HttpManager.me.StartCoroutine(showImageByPath());
    }

    public void StartGenReleaseCode()
	{
        // Both values come from PlayerPrefs; without a table id, nothing is generated.
        string tableId = PlayerPrefs.GetString("pq_table_id");
        string name = PlayerPrefs.GetString("pq_table_name");
        if (!string.IsNullOrEmpty(tableId))
		{
            codePath = Environment.CurrentDirectory + "/" + tableId + "h5code.jpg";
            if(File.Exists(codePath))
			{
                // Deletes the existing file so that the path is not left holding an image for a
                // previous generation.
                File.Delete(codePath);
            }
            if(string.IsNullOrEmpty(name))
			{
                // Falls back to the machine's host name when no table name is stored.
                name = System.Net.Dns.GetHostName();
            }
            // The content has the form base + "#" + tableId + "?" + name, requested at 330x330
            // pixels.
            HttpManager.me.StartCoroutine(GenerateQRImage(h5_code + "#" + tableId+ "?" + name, 330, 330, icon));
        }
    }

    public void ShowCodeDirect()
	{
        // Shows a prebuilt qrcode.png from the working directory, with no generation step.
        codePath = Environment.CurrentDirectory + "/qrcode.png";
        HttpManager.me.StartCoroutine(showImageByPath());
    }

    private System.Collections.IEnumerator showImageByPath()
    {
        // Loads the file through a file URL so the result arrives as a Texture2D; on failure, the
        // old texture stays shown and only a log line is written.
        WWW www = new WWW("file:///" + codePath);
        yield return www;
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            rawImage = GetComponent<RawImage>();
            if (shownCode != null) Destroy(shownCode); // the code shown before
            rawImage.texture = shownCode = www.texture;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.Log("二维码显示失败： " + www.error);
        }
    }
    //https://mp.weixin.qq.com/debug/wxadoc/dev/api/qrcode.html
    //生成小程序二维码不限制数量
    private System.Collections.IEnumerator StartGetToken(string tableId)
    {
        // First requests an access token. Only if the reply has no "errcode" key does it post a
        // JSON body carrying the table id and write the returned bytes to codePath. An empty or
        // failed reply leaves the current image unchanged.
        WWW www = new WWW("https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid=YOUR_WX_APP_ID&secret=YOUR_WX_APP_SECRET");
        yield return www;
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            Debug.Log("小程序token已获取");
            LitJson.JsonData json = LitJson.JsonMapper.ToObject<LitJson.JsonData>(www.text);
            if (!json.ContainsKey("errcode"))
            {
                LitJson.JsonData data = new LitJson.JsonData();
                data["scene"] = "tableSerialNumber=" + tableId;
                // Passing a body makes WWW send a POST; the token from the first reply is appended
                // to the query string.
                WWW parseTokenWWW = new WWW("https://api.weixin.qq.com/wxa/getwxacodeunlimit?access_token=" + (string)json["access_token"], System.Text.Encoding.UTF8.GetBytes(data.ToJson()));
                yield return parseTokenWWW;
                if (parseTokenWWW.isDone && string.IsNullOrEmpty(parseTokenWWW.error) && parseTokenWWW.bytes != null && parseTokenWWW.bytes.Length > 0)
                {
                    File.WriteAllBytes(codePath, parseTokenWWW.bytes);
                    HttpManager.me.StartCoroutine(showImageByPath());
                }
            }
        }
    }
}
