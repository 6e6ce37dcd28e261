/*
 * Loads one UI atlas texture when enabled, from Resources for HD or from a downloaded asset bundle
 * for SHD, and posts RestoredAtlases once done. On disable it frees whichever textures are set and
 * clears the materials, so the next enable loads again.
 */
using UnityEngine;

public class AtlasTextureManager : MonoBehaviour
{
    public UIAtlas hdAtlas;
    public UIAtlas shdAtlas;

    public int atlasIndex;

    /// <summary>
    /// atlasIndex selects the base name; "HD" or "SHD" is appended to form the texture asset name.
    /// </summary>
    private string AtlasName { get { return SHDLoader.atlasNames[atlasIndex]; } }

    private void OnEnable()
    {
        // Returns early when either atlas already holds a texture, so a second load never happens.
        if (hdAtlas.spriteMaterial.mainTexture != null || shdAtlas.spriteMaterial.mainTexture) return;

        // HD also serves as the fallback when SHD is selected but its atlases aren't ready.
        if (ResolutionSwitchController.IsHD || ResolutionSwitchController.isSHDButAtlasesNotReady())
        {
            var tex = Resources.Load<Texture2D>(AtlasName + "HD");
            hdAtlas.spriteMaterial.mainTexture = tex;
            hdAtlas.MarkAsChanged();

            NotificationCenter.Post(NotificationType.RestoredAtlases);
        }
        else
        {
            var assetBundleName = SHDLoader.GetAssetBundleName(atlasIndex);

            NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);

            // The throbbler is hidden and RestoredAtlases is posted even when the download fails;
            // in that case the SHD material stays without a texture.
            AssetBundleDownloadManager.Instance.DownloadAssetBundle(assetBundleName, null, www =>
            {
                NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);

                if (www.error == null)
                {
                    var foundAssetBundle = www.assetBundle;
                    var resource = foundAssetBundle.LoadAsset(AtlasName + "SHD", typeof(Texture2D)) as Texture2D;

                    shdAtlas.spriteMaterial.mainTexture = resource;
                    shdAtlas.MarkAsChanged();

                    // Unload(false) frees the bundle but keeps the loaded texture alive until
                    // OnDisable destroys it.
                    foundAssetBundle.Unload(false);
                }

                NotificationCenter.Post(NotificationType.RestoredAtlases);

                www.Dispose();
            });
        }
    }

    private void OnDisable()
    {
        // The HD texture came from Resources and goes back through UnloadAsset, while the SHD
        // bundle texture is destroyed; nulling both lets the check in OnEnable pass next time.
        if (hdAtlas.spriteMaterial.mainTexture != null)
        {
            Resources.UnloadAsset(hdAtlas.spriteMaterial.mainTexture);
            hdAtlas.spriteMaterial.mainTexture = null;
        }

        if (shdAtlas.spriteMaterial.mainTexture != null)
        {
            Destroy(shdAtlas.spriteMaterial.mainTexture);
            shdAtlas.spriteMaterial.mainTexture = null;
        }
    }
}
