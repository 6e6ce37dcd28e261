// Stands in for the ELAN local-notifications plugin for Android (ELANNotification, ELANManager),
// with the members the game calls. Nothing reaches the device: sent notifications are kept in
// ELANManager.Scheduled until cancelled; each one scheduled or cancelled is logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ELANNotification
{
	private static int _lastId;

	public string message;
	public string title;
	public string fullClassName;
	public bool useSound;
	public string soundName;
	public bool useVibration;

	public ELANNotification()
	{
		ID = ++_lastId;
	}

	public int ID { get; private set; }

	public DateTime FireDate { get; private set; }

	public void setFireDate(DateTime date)
	{
		FireDate = date;
	}

	public void send()
	{
		ELANManager.Scheduled.Add(this);
		Debug.Log("ELAN: notification " + ID + " scheduled for " + FireDate.ToString("yyyy-MM-dd HH:mm") + ": " + title + " / " + message);
	}
}

public static class ELANManager
{
	/// <summary>Stand-in only: the notifications sent and not cancelled.</summary>
	public static readonly List<ELANNotification> Scheduled = new List<ELANNotification>();

	public static void CancelLocalNotification(int id)
	{
		Scheduled.RemoveAll(n => n.ID == id);
		Debug.Log("ELAN: notification " + id + " cancelled");
	}
}
