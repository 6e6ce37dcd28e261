using System;
using UnityEngine;

public static class Program
{
	// Loads the boot scene as Unity would, then runs the player loop on the commands typed.
	public static void Main(string[] args)
	{
		BootScene.Load();
		PlayerLoop.Run(Console.In);
	}
}
