/*
 * Builds one list of pending ticket and life requests from MessageCenter's four request
 * collections, creating an item from the matching prefab for each entry. The ListBase overrides
 * report whether any collection has entries, give a fixed 170 per item, and instantiate items in a
 * fixed order, passing each a running index to PlaceItem.
 */
using System;
using UnityEngine;

public class FacebookRequestsList : ListBase
{
	public LifeRequestItem lifeRequestItemPrefab;

	public LifeGivenItem lifeGivenItemPrefab;

	public TicketRequestItem ticketRequestItemPrefab;

	public TicketGiftItem ticketGiftItemPrefab;

	protected override bool HasItems()
	{
		// True if at least one of the four collections is non-empty; all four empty means there
		// are no items to create.
		return MessageCenter.Instance.lifeDemandRequests.size > 0 || MessageCenter.Instance.lifeGiftRequests.size > 0 || MessageCenter.Instance.ticketGiftRequests.size > 0 || MessageCenter.Instance.ticketDemandRequests.size > 0;
	}

	protected override int GetVerticalSpacePerItem()
	{
		int result = 170;
		return result;
	}

	protected override void CreateItems()
	{
		// Running position shared by all four loops, so 2 ticket demands and 1 ticket gift yield
		// indices 0, 1, then 2.
		int num = 0;
		for (int i = 0; i < MessageCenter.Instance.ticketDemandRequests.size; i++)
		{
			RequestInfo r = MessageCenter.Instance.ticketDemandRequests[i];
			TicketRequestItem ticketRequestItem = UnityEngine.Object.Instantiate(ticketRequestItemPrefab);
			ticketRequestItem.SetData(r);
			PlaceItem(ticketRequestItem.transform, num);
			num++;
		}
		for (int j = 0; j < MessageCenter.Instance.ticketGiftRequests.size; j++)
		{
			RequestInfo r2 = MessageCenter.Instance.ticketGiftRequests[j];
			TicketGiftItem ticketGiftItem = UnityEngine.Object.Instantiate(ticketGiftItemPrefab);
			ticketGiftItem.SetData(r2);
			PlaceItem(ticketGiftItem.transform, num);
			num++;
		}
		for (int k = 0; k < MessageCenter.Instance.lifeDemandRequests.size; k++)
		{
			RequestInfo r3 = MessageCenter.Instance.lifeDemandRequests[k];
			LifeRequestItem lifeRequestItem = UnityEngine.Object.Instantiate(lifeRequestItemPrefab);
			lifeRequestItem.SetData(r3);
			PlaceItem(lifeRequestItem.transform, num);
			num++;
		}
		for (int l = 0; l < MessageCenter.Instance.lifeGiftRequests.size; l++)
		{
			RequestInfo r4 = MessageCenter.Instance.lifeGiftRequests[l];
			LifeGivenItem lifeGivenItem = UnityEngine.Object.Instantiate(lifeGivenItemPrefab);
			lifeGivenItem.SetData(r4);
			PlaceItem(lifeGivenItem.transform, num);
			num++;
		}
	}
}
