/*
 * Moves the tagline horizontally and sets its child labels' font size from a per-language table,
 * reapplied on enable and from OnLocalize when the language changes.
 */
using UnityEngine;

public class TaglineCentering : MonoBehaviour
{
    [System.Serializable]
    public class TaglineCenteringOffset
    {
        public string language;
        public int offsetX;
        public int fontSize = 39;
    }
    public TaglineCenteringOffset[] offsets;

    private UILabel[] _labels;

    private void Awake()
    {
        _labels = GetComponentsInChildren<UILabel>();
    }

    private void OnEnable()
    {
        // The first entry matching the current language wins; only x of the local position
        // changes.
        for (int i = 0; i < offsets.Length; i++)
        {
            if (offsets[i].language == Localization.language)
            {
                Vector3 position = transform.localPosition;
                position.x = offsets[i].offsetX;
                transform.localPosition = position;

                for (int j = 0; j < _labels.Length; j++)
                {
                    _labels[j].fontSize = offsets[i].fontSize;
                }

                return;
            }
        }

        // No entry matched: pauses the editor so an unlisted language gets noticed.
        Debug.Break(); // Validation: all supported languages must be validated
    }

    private void OnLocalize()
    {
        OnEnable();
    }
}
