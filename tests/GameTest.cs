using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

// Base of the tests that play the game from the start's scene with the player's commands. No object
// or listener is left for the next test; the statics are as a new process has them.
public abstract class GameTest : IDisposable
{
	// The exceptions a test counts are its own, not those of a test before it that ran frames outside this base.
	protected GameTest() => UnityEngine.Debug.ExceptionsLogged = 0;

	public void Dispose()
	{
		int exceptions = UnityEngine.Debug.ExceptionsLogged;
		UnityEngine.Debug.ExceptionsLogged = 0;
		PlayerLoop.Reset();
		NotificationCenter.Reset_USE_ONLY_FOR_UNIT_TESTS();
		typeof(StatsManager).TypeInitializer.Invoke(null, null);
		typeof(GameConstants).TypeInitializer.Invoke(null, null);
		typeof(Mixpanel).TypeInitializer.Invoke(null, null);
		foreach (Type t in new[] { typeof(LevelsManager), typeof(MessageCenter), typeof(InvalidWordsManager) })
			t.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Facebook.Unity.FB.LogOut();
		Facebook.Unity.LocalGraph.Clear();
		// The open dialogs' stack, as the input switches, is static.
		typeof(GameInput).TypeInitializer.Invoke(null, null);
		GameInput.IsGamePaused = GameInput.IsGameTimerPaused = GameInput.isSelectingTileForPowerUp = GameInput.isWaitingForSwipeForPowerUp = false;
		typeof(Dialog).TypeInitializer.Invoke(null, null);
		typeof(DebugViewManager).GetField(nameof(DebugViewManager.OnDebugView), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		DebugViewManager.isShowingDebug = false;
		// The ad events are static: a destroyed AdsManager's handlers would answer the next test's ads.
		foreach (var handlers in typeof(SupersonicEvents).GetFields())
			handlers.SetValue(null, null);
		// The game's objects that only the listeners held are unreachable now: their finalizers
		// (DecipherBot, IAPOffersData, WeeklyChallengeData remove listeners) run here, not on the
		// collector's thread while the next test adds listeners.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		// A test fails when the game logged an exception.
		Xunit.Assert.Equal(0, exceptions);
	}

	// A fresh game on a fresh data folder (or, on a restart, the last one), from the start's scene,
	// once the dictionary is read.
	protected void Boot(bool restart = false)
	{
		if (!restart)
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("prefs").FullName);
		Dispose();
		BootScene.Load();
		PlayerLoop.RunFrame();
		for (int i = 0; i < 6000 && !WordMatcher.Instance.IsDictionaryLoaded; i++)
			Thread.Sleep(10);
	}

	protected static void Play(params string[][] commands)
	{
		foreach (string command in commands.SelectMany(c => c))
			PlayerLoop.Execute(command);
	}

	protected static void Play(params string[] commands) => Play(new[] { commands });

	// The main menu's Play: the map.
	protected static readonly string[] ToMap = { "wait 6", "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 2" };

	// The map, level 1's info, Play (a life), the storyboard skipped, then the board settles.
	protected static readonly string[] ToLevel1 = ToMap.Concat(new[] { "Node1 OnClick", "wait 1", "LevelInfo OnPlayClickedMsg", "wait 2", "StoryBoard(Clone) OnClick", "wait 8" }).ToArray();

	// Letters pressed in turn, then the word button.
	protected static string[] Word(params string[] cells) =>
		cells.Select(c => c + " OnPress true").Append("ProcessWord OnProcessWordMsg").Append("wait 3").ToArray();

	protected static Tile TileAt(string cell) => GameObject.Find(cell).GetComponent<TilePlaceHolder>().tile;

	protected static bool Shown(string path) => GameObject.Find(path) != null;
	protected static string Text(string path) => GameObject.Find(path).GetComponent<UILabel>().text;

	// A run of the start in its own process on that data folder, with the player's commands; its output.
	protected static string Run(string data, params string[] commands)
	{
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
		};
		start.Environment["PERSISTENT_DATA_PATH"] = data;
		using Process game = Process.Start(start);
		// The player types once the game is up and its dictionary read (on a thread of its own, slower on a
		// loaded machine).
		Thread.Sleep(3000);
		game.StandardInput.Write(string.Join("\n", commands) + "\n");
		game.StandardInput.Close();
		string output = game.StandardOutput.ReadToEnd();
		game.WaitForExit();
		Xunit.Assert.DoesNotContain("Exception: ", output);
		return output;
	}
}
