using UnityEngine;
using RenderHeads.Media.AVProVideo;
using LordeTra;
using UnityEngine.UI;

/// <summary>
/// Shows the frames of a looping video on a RawImage; nothing is drawn until SetMedia has opened a
/// file.
/// </summary>
public class SeaBottomMedia : MonoBehaviour {

    public RawImage rawImage;
    private bool startUpdate = false;
    public MediaPlayer mediaPlayer;
    private Material videoMat;

    // Update is called once per frame
    void Update()
    {
        ApplyTexture();
    }

    private void ApplyTexture()
    {

        if (startUpdate && mediaPlayer)
        {
            if (!rawImage.enabled)
            {
                rawImage.enabled = true;
            }

            // The texture is fetched again every frame, so the image follows whatever texture the
            // player currently produces.
            rawImage.texture = mediaPlayer.TextureProducer.GetTexture();

        }



    }

    public void SetMedia(string videoName)
    {
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, videoName, true);

        Material pqMat = AssetBundleMgr._Instance.LoadAssetFromBundle<Material>("lordetra.common", "PQNormalCupVideoMat");
        // A fresh material is built from the bundle material's shader, so setting it here leaves
        // the shared bundle asset unchanged; the one an earlier call built is destroyed.
        if (videoMat != null) Destroy(videoMat);
        rawImage.material = videoMat = new Material(pqMat.shader);

        startUpdate = true;
    }

    void OnDisable()
    {
        // The component also disables itself, so the image stays hidden until something enables it
        // again and calls SetMedia.
        startUpdate = false;
        rawImage.texture = null;
        rawImage.enabled = false;
        enabled = false;

    }

}
