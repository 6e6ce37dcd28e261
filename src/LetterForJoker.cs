/*
 * Shows one letter the player can pick for the joker powerup, tinted with the joker color, with
 * its display character and points taken from the letter distributor. A click posts
 * SelectedJokerLetter carrying this tile and turns the label red until Deselect makes it white
 * again.
 */
using UnityEngine;

public class LetterForJoker : MonoBehaviour
{
    public UILabel label;
    public UILabel points;
    public UISprite tileSprite;

    private char _letter;

    public char Letter {
        get { return _letter; }
    }

    private void Awake()
    {
        tileSprite.color = LetterTileInProgress.JOKER_COLOR;
    }

    public void SetLetter(char c)
    {
        _letter = c;
        label.text = LanguinisLetterDistributor.Instance.GetCharacterToDisplay(c);
        points.text = LanguinisLetterDistributor.Instance.GetPointsForLetter(c).ToString();
    }

    public void Deselect()
    {
        label.color = Color.white;
    }

    private void OnClick()
    {
        NotificationCenter.Post(NotificationType.SelectedJokerLetter, this);
        label.color = Color.red;
    }
}
