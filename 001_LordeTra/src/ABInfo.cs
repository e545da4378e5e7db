using UnityEngine;

// One loaded bundle and its reference count; a new entry counts its first load.
public class ABInfo
{
    public AssetBundle assetBundle;
    public int refCount;

    public ABInfo(string bundleName, AssetBundle assetBundle)
    {
        this.assetBundle = assetBundle;
        refCount = 1;
    }

    public void Dispose()
    {
        if (assetBundle != null)
        {
            assetBundle.Unload(false);
            assetBundle = null;
        }
    }
}
