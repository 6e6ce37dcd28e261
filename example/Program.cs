using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		// The boot scene is built here (RegisterScene and load it) once its managers compile.
		PlayerLoop.Run(Console.In);
	}
}
