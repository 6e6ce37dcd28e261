/*
 * Holds the free-hearts offer state parsed from a dictionary, and reports seconds left and whether
 * the offer is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FreeHeartsData 
{
	private bool _isEnabled = false;
	private DateTime _endDate = DateTime.UtcNow;
	private string _id = string.Empty;

	public string Id
	{
		get
		{
			return _id;
		}
	}
	
	public void ParseFromLeanplum(Dictionary<string, object> dict)
	{
		_isEnabled = (bool) dict["isEnabled"];
		string end = (string) dict["ends"];
		_endDate = Mixpanel.ParseTimeStampInUtc(end);
		// The end timestamp string doubles as the offer id, so a new end date gives new per-offer
		// preference keys.
		_id = end;
	}
	
	public int SecondsLeft
	{
		get
		{
			if (_isEnabled == false)
				return -1;
			
			// Truncated toward zero, e.g. 1.7 seconds left gives 1.
			return (int) (_endDate - DateTime.UtcNow).TotalSeconds;
		}
	}
	
	public bool IsRunning()
	{
		return _isEnabled && SecondsLeft > 0;
	}
}
