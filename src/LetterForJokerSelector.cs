/*
 * Builds a grid of joker letter tiles for the current language while its screen is visible. Awake
 * subscribes to the show and hide notifications and deactivates the object; those notifications
 * drive the ScreenBase. Each activation spawns one pooled tile per letter, and each deactivation
 * returns them all to the pool.
 */
using System.Collections.Generic;

using UnityEngine;

public class LetterForJokerSelector : MonoBehaviour
{
    public PoolObject letterPrefab;

    private ScreenBase _screenBase;

    /// <summary>
    /// Tiles spawned by the current activation, in letter order; OnDisable despawns every one and
    /// empties the list.
    /// </summary>
    private List<PoolObject> _letters = new List<PoolObject>(26);

    private void Awake()
    {
        _screenBase = GetComponent<ScreenBase>();

        NotificationCenter.AddListener(OnShowLettersForJokerPowerup, NotificationType.ShowLettersForJokerPowerup);
        NotificationCenter.AddListener(OnHideLettersForJokerPowerup, NotificationType.HideLettersForJokerPowerup);

        // We need to disable gameobjects for optimization
        // This will later be turned on by the _screenBase component
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnShowLettersForJokerPowerup, NotificationType.ShowLettersForJokerPowerup);
        NotificationCenter.RemoveListener(OnHideLettersForJokerPowerup, NotificationType.HideLettersForJokerPowerup);
    }

    private void OnEnable()
    {
        char[] characters = LanguinisLetterDistributor.Instance.GetLettersUsedInCurrentLanguage();
        // Integer division: with 26 letters this is 4, so the vertical centring below uses rows /
        // 2 = 2.
        int rows = characters.Length / 6;

        var letterPool = Pool.Get(letterPrefab, 30);
        for (int i = 0; i < characters.Length; i++)
        {
            letterPool.Spawn(poolObject => {
                _letters.Add(poolObject);
                LetterForJoker letter = poolObject.GetComponent<LetterForJoker>();

                letter.SetLetter(characters[i]);
                // Six columns per row, filled left to right, then top to bottom.
                int column = i % 6;
                int row = i / 6;

                Vector3 pos = Vector3.zero;
                // Centres six 85-unit cells on zero: column 0 gives 85 * (-3) + 42.5 = -212.5, and
                // column 5 gives 212.5.
                pos.x = 85 * (column - 3) + 42.5f;
                // Rows go downward from the top; with 26 letters row 0 sits at 85 * 2 + 42.5 =
                // 212.5, and row 4, which holds the last two letters, sits at -127.5.
                pos.y = 85 * (rows / 2 - row) + 42.5f;

                Transform letterTransform = letter.transform;
                letterTransform.parent = transform;
                letterTransform.localScale = Vector3.one;
                letterTransform.localPosition = pos;
                // Restores clickability in case DisableAllExceptCharMsg switched this collider off
                // before the tile went back to the pool.
                letter.GetComponent<Collider>().enabled = true;
            });
        }
    }

    private void OnDisable()
    {
        if (App.isQuitting)
        {
            return;
        }
        for (int i = 0; i < _letters.Count; i++) {
            _letters[i].Despawn();
        }
        _letters.Clear();
    }

    private void OnShowLettersForJokerPowerup(Notification note)
    {
        _screenBase.Show();
    }

    private void OnHideLettersForJokerPowerup(Notification note)
    {
        _screenBase.Hide();
    }

    /// <summary>
    /// Leaves only the tiles whose letter equals the lowercased first character clickable. The
    /// string must be non-empty, because s[0] throws on an empty one. The comparison is exact, so a
    /// tile holding an uppercase letter never matches.
    /// </summary>
    private void DisableAllExceptCharMsg(string s)
    {
        s = s.ToLower();
        char c = s[0];

        for (int i = 0; i < _letters.Count; i++)
        {
            LetterForJoker letter = _letters[i].GetComponent<LetterForJoker>();
            Collider collider = letter.GetComponent<Collider>();
            if (letter.Letter != c)
            {
                collider.enabled = false;
            }
            else
            {
                collider.enabled = true;
            }
        }
    }
}
