using UnityEngine;

/// <summary>
/// The coin shop. It opens on NeedsMoreVirtualCurrency, marks the smallest pack that covers the
/// missing coins as needed, and posts ClosedVirtualCurrencyPacksDialog whenever it closes, so the
/// asker can offer its purchase again.
/// </summary>
public class NeedsMoreVirtualCurrencyDialog : MonoBehaviour
{
	public VirtualCurrencyPack[] packs;
	public Transform scrollPanel;

	private ScreenBase _screen;
	private Vector3 _scrollPanelStartPos;

	void Awake()
	{
		_screen = GetComponent<ScreenBase>();
		_scrollPanelStartPos = scrollPanel.localPosition;

		for (int i = 0; i < packs.Length; i++)
		{
			packs[i].RegisterListeners();
		}

		// Registered before deactivating itself so the hidden dialog can still be opened.
		NotificationCenter.AddListener(OnNeedsMoreVirtualCurrency, NotificationType.NeedsMoreVirtualCurrency);
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnNeedsMoreVirtualCurrency, NotificationType.NeedsMoreVirtualCurrency);
	}

	private void OnNeedsMoreVirtualCurrency(Notification note)
	{
		NeedsMoreVirtualCurrencyInfo info = (NeedsMoreVirtualCurrencyInfo)note.data;

		// Packs refresh their comments in OnEnable, so the needed mark comes after the show.
		_screen.Show();
		ResetScrollPanel();

		int missing = info.amount - VirtualCurrency.Amount;
		if (missing <= 0)
		{
			return;
		}
		for (int i = 0; i < packs.Length; i++)
		{
			if (packs[i].Coins >= missing)
			{
				packs[i].SetAsNeeded();
				return;
			}
		}
	}

	public void ResetScrollPanel()
	{
		scrollPanel.localPosition = _scrollPanelStartPos;
	}

	void HideMsg()
	{
		NotificationCenter.Post(NotificationType.ClosedVirtualCurrencyPacksDialog);
	}
}
