/*
 * Holds a one-day coin gift parsed from a dictionary: amount, give date, and the date string
 * reused as id.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class HolidayGiftData
{
	DateTime _giveDate;
	int _amount;
	string _id = string.Empty;

	public int Amount
	{
		get
		{
			return _amount;
		}
	}

	public string Id
	{
		get
		{
			return _id;
		}
	}

	public HolidayGiftData ()
	{
		// Until parsed, the give date is this fixed day.
		_giveDate = Mixpanel.ParseTimeStampInUtc("2014-01-01T00:00:00");
	}
	
	public void ParseFromLeanplum(Dictionary<string, object> dict)
	{
		LeanplumWrapper.GetInt(dict["amount"], out _amount);
		string giveDate = (string) dict["giveDate"];
		_giveDate = Mixpanel.ParseTimeStampInUtc(giveDate);
		_id = giveDate;
	}
	
	public bool IsForToday()
	{
		DateTime today = DateTime.Today;
		// Compares only year and day-of-year, so any time of day in the give date is ignored.
		return _giveDate.DayOfYear == today.DayOfYear && _giveDate.Year == today.Year;
	}
}
