/*
 * Loops a demonstration of a letter tile running out of time: the timer fill drains while its hue
 * slides from green to red, then the tile cracks, the background fades out and a glow pulses. Each
 * cycle lasts ten seconds and restarts whenever the object is enabled. The whole object is hidden
 * when the map is viewed.
 */
using System.Collections;

using UnityEngine;

public class LetterTileForTutorial : MonoBehaviour
{
    public GameObject graphics;
    public UISprite timeLeft;
    public UISprite background;
    public UISprite crackedLetterTileSprite;
    public UISprite crackedLetterTileGlowSprite;

    private void Start()
    {
        NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
    }

    private void OnDestroy()
    {
        NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
    }

    private void OnEnable()
    {
        // Deactivating the object stops its coroutines, so every enable starts a fresh cycle from
        // the beginning.
        StartCoroutine(AnimateLetterTileLoopCoroutine());
    }

    private void OnViewingMap(Notification note)
    {
        gameObject.SetActive(false);
    }

    public void ShowMsg()
    {
        gameObject.SetActive(true);
    }

    public void HideMsg()
    {
        gameObject.SetActive(false);
    }

    private IEnumerator AnimateLetterTileLoopCoroutine()
    {
        while (true)
        {
            AnimateLetterTile();
            // The drain tween lasts 5 and its fades last 1, so the cracked tile stays on screen
            // for the rest of this wait before the graphics are hidden.
            yield return new WaitForSeconds(9f);
            graphics.SetActive(false);
            yield return new WaitForSeconds(1f);
        }
    }

    private void AnimateLetterTile()
    {
        graphics.SetActive(true);
        background.cachedGameObject.SetActive(true);
        background.alpha = 1;
        crackedLetterTileSprite.cachedGameObject.SetActive(false);
        crackedLetterTileGlowSprite.cachedGameObject.SetActive(false);
        timeLeft.fillAmount = 1;

        MyTween.ValueTo(this, 1, 0, 5, f => {
            timeLeft.fillAmount = f;
            // see AnimatableLetterTile.SetHue
            float hue = f * 120 / 360;
            HSBColor col = new HSBColor(hue, 1, 1, timeLeft.alpha);
            timeLeft.color = col.ToColor();
        }, 0, MyTween.Ease.linear, () => {
            crackedLetterTileSprite.cachedGameObject.SetActive(true);
            crackedLetterTileGlowSprite.cachedGameObject.SetActive(true);

            crackedLetterTileSprite.alpha = 0;
            crackedLetterTileSprite.FadeTo(1, 1);
    
            background.FadeTo(0, 1, 0, () => background.cachedGameObject.SetActive(false));
    
            crackedLetterTileGlowSprite.alpha = 0;
            crackedLetterTileGlowSprite.FadeTo(1, 1, 0, null, MyTween.Loop.pingPong);
        });
    }
}
