/*
 * Singleton that holds one prefab label per text style and copies that prefab's look onto any
 * label. The instance is found lazily on first access or set by the first Awake, and it survives
 * scene loads. UpdateLabelSettingsFor picks the prefab for a style. The static copier then moves
 * font, colour, gradient, effect and spacing settings across and refreshes the label.
 */
using UnityEngine;

public class TextStyleManager : MonoBehaviour 
{
    #region Singleton implementation
    private static TextStyleManager _instance;
    /// <summary>
    /// Lazy lookup searches the scene once; if none exists it logs an error and returns null, so
    /// callers such as TextStyleSelector then fail.
    /// </summary>
    public static TextStyleManager Instance
    {
      get
      {
          if(_instance == null)
          {
              _instance = FindObjectOfType(typeof (TextStyleManager)) as TextStyleManager;
              if(_instance == null)
              {
                  Debug.LogError(string.Format("No gameObject with {0} component exists. Make sure to create a gameObject with {0} component", new System.Diagnostics.StackFrame().GetMethod().DeclaringType));
              }
          }

          return _instance;
      }
    }

    private void Awake()
    {
        // A later duplicate destroys its whole game object, not just this component, and the
        // earlier instance stays.
        if (_instance != null && _instance != this)
        {
            Debug.LogWarning(string.Format("{0} Instance already exists on another gameObject. Destroying this gameObject {1}", GetType().Name, gameObject.name));

            Destroy(gameObject);
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
    #endregion

    public UILabel titlePrefab;
    public UILabel textPrefab;
    public UILabel smallTextPrefab;
    public UILabel buttonTextPrefab;
    public UILabel HUDTextPrefab;
    public UILabel speechBubbleTextPrefab;

    public void UpdateLabelSettingsFor(UILabel label, TextStyleSelector.TextStyle style)
    {
        UILabel prefab = null;
        // Each TextStyle value maps to exactly one of the six prefab fields above.
        switch(style)
        {
            case TextStyleSelector.TextStyle.Title:
                prefab = titlePrefab;
                break;
            case TextStyleSelector.TextStyle.Text:
                prefab = textPrefab;
                break;
            case TextStyleSelector.TextStyle.SmallText:
                prefab = smallTextPrefab;
                break;
            case TextStyleSelector.TextStyle.ButtonText:
                prefab = buttonTextPrefab;
                break;
            case TextStyleSelector.TextStyle.HUDText:
                prefab = HUDTextPrefab;
                break;
            case TextStyleSelector.TextStyle.SpeechBubbleText:
                prefab = speechBubbleTextPrefab;
                break;
            default:
                break;
        }

        UpdateLabelSettingsForLabelFromPrefab(label, prefab);
    }

    public static void UpdateLabelSettingsForLabelFromPrefab(UILabel label, UILabel prefab)
    {
        // A bitmap font takes precedence: it is copied, the TrueType font is cleared, and size and
        // style stay as the label had them. Otherwise size, style and TrueType font come from the
        // prefab and the bitmap font is cleared, so only one font source is left set.
        if (prefab.bitmapFont != null)
        {
            label.bitmapFont = prefab.bitmapFont;
            label.trueTypeFont = null;
        }
        else
        {
            label.fontSize = prefab.fontSize;
            label.fontStyle = prefab.fontStyle;
            label.trueTypeFont = prefab.trueTypeFont;
            label.bitmapFont = null;
        }

        // These settings are copied whichever font branch ran.
        label.gradientTop = prefab.gradientTop;
        label.gradientBottom = prefab.gradientBottom;
        label.applyGradient = prefab.applyGradient;
        label.color = prefab.color;
        label.keepCrispWhenShrunk = prefab.keepCrispWhenShrunk;
        label.effectStyle = prefab.effectStyle;
        label.effectDistance = prefab.effectDistance;
        label.effectColor = prefab.effectColor;
        label.spacingX = prefab.spacingX;
        label.spacingY = prefab.spacingY;

        label.UpdateNGUIText();
    }
}
