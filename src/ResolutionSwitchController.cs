/*
 * Chooses the texture tier once at startup from the larger screen dimension and the platform. It
 * then points each reference atlas and font at a replacement loaded from Resources by name plus a
 * suffix. Screens at or above the cutoff, on any platform but Android, become SHD. They start on
 * HD atlases and switch to "SHD" only when SHDAtlasesInitialisedFromCachedBundles arrives. All
 * other screens become HD. IsHD, IsSHD and isSHDButAtlasesNotReady expose the choice to other code
 * such as SHDLoader.
 */
using UnityEngine;

public class ResolutionSwitchController : MonoBehaviour
{
    public UIAtlas[] referenceAtlases;
    public UIAtlas compressedAtlas2AdditiveReference;
    public UIFont[] referenceFonts;

    /// <summary>
    /// Compared against max(width, height). For example, 2048x1536 gives 2048, which is SHD off
    /// Android, while 1280x720 gives 1280, which is HD.
    /// </summary>
    public int SHDResolutionCutOff = 1500;

    private string _suffix;

    /// <summary>
    /// Static so other code can read it without a reference. IsHD is its negation, so exactly one
    /// of IsHD and IsSHD is true.
    /// </summary>
    private static bool _isSHD = false;

    public static bool IsHD
    {
        get
        {
            return !_isSHD;
        }
    }

    public static bool IsSHD
    {
        get
        {
            return _isSHD;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        int maxScreenResolution = Mathf.Max(Screen.width, Screen.height);

        print("Screen resolution is " + Screen.width + "x" + Screen.height);

        if (maxScreenResolution >= SHDResolutionCutOff
            && Application.platform != RuntimePlatform.Android
        )
        {
            // This is needed to trigger the atlases to be switched for the first time
            QualitySettings.SetQualityLevel(2);

            Debug.Log("Setting texture to SHD but we have to wait for atlases being downloaded");

            // The suffix stays "HD" in SHD mode; the "SHD" suffix is only passed by the
            // notification handler.
            _isSHD = true;
            _suffix = "HD";

            // Removed again in the handler, so the SHD switch happens at most once.
            NotificationCenter.AddListener(OnSHDAtlasesInitialisedFromCachedBundles, NotificationType.SHDAtlasesInitialisedFromCachedBundles);
        }
        else
        {
            SetAsHD();
        }

        // If SHD, we want to immediately switch to HD atlases because the SHD atlases are not available yet for usage
        if (IsHD || isSHDButAtlasesNotReady())
        {
            // In SHD mode with all atlases already downloaded, nothing is switched here; the
            // switch waits for the notification.
            SwitchToAtlasWithSuffix(_suffix, forceChange: true);
        }
    }

    private void SetAsHD()
    {
        QualitySettings.SetQualityLevel(1); // Hard coded value due to windows editor issue in Unity 4.2.1 https://fogbugz.unity3d.com/default.asp?624719_lm1dcss7d5392ms3

        Debug.Log("Setting texture to HD");

        _isSHD = false;
        _suffix = "HD";
    }

    public static bool isSHDButAtlasesNotReady()
    {
        // True only in SHD mode while at least one atlas lacks its downloaded flag.
        return _isSHD && !SHDLoader.HasDownloadedAllAtlases();
    }

    /// <summary>
    /// With forceChange, each replacement is loaded from Resources by reference name plus suffix,
    /// for example "GameAtlas" + "HD". A missing resource leaves that atlas unchanged. Without
    /// forceChange, the existing replacement is only marked changed.
    /// </summary>
    private void SwitchToAtlasWithSuffix(string suffix, bool forceChange = false)
    {
        for (int i = 0; i < referenceAtlases.Length; i++)
        {
            var expectedAtlasName = referenceAtlases[i].name + suffix;

            UIAtlas targetAtlas;

            if (forceChange)
            { 
                GameObject atlasGameObject = Resources.Load<GameObject>(expectedAtlasName);
                if (atlasGameObject == null)
                {
                    continue;
                }
                targetAtlas = atlasGameObject.GetComponent<UIAtlas>();
                referenceAtlases[i].replacement = targetAtlas;
            }
            else
            {
                targetAtlas = referenceAtlases[i].replacement;
            }

            // Marking the atlas changed makes widgets that use it refresh with the new textures.
            targetAtlas.MarkAsChanged();

            // An extra atlas mirrors CompressedAtlas2's sprite list and main texture.
            if (referenceAtlases[i].name == "CompressedAtlas2")
            {
                compressedAtlas2AdditiveReference.spriteList = referenceAtlases[i].spriteList;
                compressedAtlas2AdditiveReference.spriteMaterial.mainTexture = referenceAtlases[i].spriteMaterial.mainTexture;
            }
        }
        // Fonts are always loaded from Resources, whatever forceChange is, and a missing font
        // resource is skipped.
        for (int i = 0; i < referenceFonts.Length; i++)
        {
            var expectedFontName = referenceFonts[i].name + suffix;

            GameObject fontGameObject = Resources.Load(expectedFontName) as GameObject;
            if (fontGameObject == null)
            {
                continue;
            }
            referenceFonts[i].replacement = fontGameObject.GetComponent<UIFont>();
        }

        // Collecting first drops managed references, so UnloadUnusedAssets can free the textures
        // the old replacements held.
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    private void OnSHDAtlasesInitialisedFromCachedBundles(Notification note)
    {
        SwitchToAtlasWithSuffix("SHD", forceChange: true);

        NotificationCenter.RemoveListener(OnSHDAtlasesInitialisedFromCachedBundles, NotificationType.SHDAtlasesInitialisedFromCachedBundles);
    }
}
