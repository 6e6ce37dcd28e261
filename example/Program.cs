using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		// The boot scene goes here once its managers compile: PlayerLoop.RegisterScene for it and the
		// map scene, then SceneManager.LoadScene(0), which builds it on the first frame and wakes its
		// objects only after all of them are built and wired, as a loaded scene does.
		PlayerLoop.Run(Console.In);
	}
}
