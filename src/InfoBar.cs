using UnityEngine;

/// <summary>
/// The bar at the top of the menus with the player's coins and lives, shown on ShowInfoBar and
/// hidden on HideInfoBar. When coins are gained, a coin flies to the bar from sourceOfCoins, the
/// place on screen that gave them (zero: no flight).
/// </summary>
public class InfoBar : MonoBehaviour
{
	public static Vector3 sourceOfCoins;

	public UILabel coinsLabel;
	public UILabel livesLabel;
	public UILabel lifeTimerLabel;
	public UISprite flyingCoin;

	private ScreenBase _screen;
	private int _shownCoins = -1;

	void Awake()
	{
		_screen = GetComponent<ScreenBase>();
		NotificationCenter.AddListener(OnShowInfoBar, NotificationType.ShowInfoBar);
		NotificationCenter.AddListener(OnHideInfoBar, NotificationType.HideInfoBar);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnShowInfoBar, NotificationType.ShowInfoBar);
		NotificationCenter.RemoveListener(OnHideInfoBar, NotificationType.HideInfoBar);
	}

	private void OnShowInfoBar(Notification note)
	{
		_screen.Show();
	}

	private void OnHideInfoBar(Notification note)
	{
		_screen.Hide();
	}

	void Update()
	{
		int coins = VirtualCurrency.Amount;
		if (coins != _shownCoins)
		{
			if (coins > _shownCoins && _shownCoins >= 0 && sourceOfCoins != Vector3.zero)
			{
				FlyCoinFrom(sourceOfCoins);
			}
			sourceOfCoins = Vector3.zero;
			_shownCoins = coins;
			coinsLabel.text = coins.ToString();
		}

		livesLabel.text = LiveManager.Instance.Lives.ToString();
		lifeTimerLabel.text = LiveManager.Instance.IsFull ? string.Empty : UIUtils.FormatSeconds(LiveManager.Instance.SecondsLeftToReplenishALife);
	}

	private void FlyCoinFrom(Vector3 source)
	{
		flyingCoin.gameObject.SetActive(true);
		flyingCoin.transform.position = source;
		MyTween.MoveTo(flyingCoin, coinsLabel.transform.position, 0.5f, 0, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInCubic, () =>
		{
			flyingCoin.gameObject.SetActive(false);
		});
	}
}
