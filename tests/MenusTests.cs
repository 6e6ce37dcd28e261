/*
 * Unit tests that build menu pieces by hand instead of booting the game: the menu state machine,
 * the dialog stack with its modal dialog, the storyboard and the chest. MenusTests does not derive
 * from GameTest, so each test after the first resets the player loop and the notification center
 * itself. Each test then creates GameObjects, wires the fields a scene would set, and runs frames
 * with PlayerLoop.Wait. Results are read through notification listeners and component state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenusTests
{
	enum T { Go, Back, Nowhere }
	enum S { A, B }

	[Fact]
	public void MenuStateMachineEntersFirstStateAndRunsLeaveThenEnterOnTransition()
	{
		var log = new List<string>();
		// The callback logs every state change after it happens.
		var fsm = new FSMSystem<T, S>("test", s => log.Add("changed " + s));
		var a = new FSMState<T, S>(S.A);
		a.AddTransition(T.Go, S.B);
		a.DoBeforeEntering += () => log.Add("enter A");
		a.DoBeforeLeaving += () => log.Add("leave A");
		var b = new FSMState<T, S>(S.B);
		b.AddTransition(T.Back, S.A);
		b.DoBeforeEntering += () => log.Add("enter B from " + fsm.PreviousStateID);
		b.Update += () => log.Add("update B");
		fsm.AddState(a);
		fsm.AddState(b);
		// The first state added becomes current, and its enter handler runs at once.
		Assert.Equal(S.A, fsm.CurrentStateID);

		fsm.PerformTransition(T.Back);   // A has no Back: ignored
		fsm.PerformTransition(T.Go);
		fsm.Update();

		Assert.Equal(S.B, fsm.CurrentStateID);
		// On a transition the old state's leave handler runs, then the new state's enter handler
		// with PreviousStateID already set, then the change callback. Update runs only the current
		// state's handler.
		Assert.Equal(new[] { "enter A", "leave A", "enter B from A", "changed B", "update B" }, log);
	}

	/// <summary>
	/// A child label under the parent, for the label fields the dialogs expect.
	/// </summary>
	static UILabel Label(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<UILabel>();
	}

	[Fact]
	public void DialogStackCountsOpenDialogsAndTheModalRunsTheChosenButtonsAction()
	{
		PlayerLoop.Reset();
		NotificationCenter.Reset_USE_ONLY_FOR_UNIT_TESTS();
		Dialog.ResetStack();
		// Pause is a Dialog, which the stack counts once it is shown.
		var pause = new GameObject("Pause", typeof(ScreenBase), typeof(Dialog));
		var modalGo = new GameObject("Modal", typeof(ScreenBase));
		var modal = modalGo.AddComponent<ModalDialog>();
		modal.titleLabel = Label(modalGo, "Title");
		modal.textLabel = Label(modalGo, "Text");
		modal.okLabel = Label(modalGo, "Ok");
		modal.cancelLabel = Label(modalGo, "CancelLabel");
		modal.cancelButton = new GameObject("Cancel");
		object handedOn = null;
		// Records the queued dialog that is handed on when the modal closes.
		NotificationCenter.AddListener(note => handedOn = note.data, NotificationType.UI_DequeueModalDialog);
		bool quit = false;

		pause.GetComponent<ScreenBase>().Show();
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("quit.title", "Quit?", "button.ok", "button.cancel", () => quit = true));
		var second = new ModalDialogInfo("other.title", "Later");
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, second);
		// Pause plus the open modal make two, and the second modal waits in the queue uncounted.
		Assert.Equal(2, Dialog.NumOfDialogs);
		Assert.True(modalGo.activeSelf);
		Assert.Equal("Quit?", modal.textLabel.text);
		Assert.True(modal.cancelButton.activeSelf);

		// OK runs the chosen action, closes the modal and hands the queued dialog on through
		// UI_DequeueModalDialog.
		modal.OnOkClickedMsg();
		Assert.True(quit);
		Assert.Equal(1, Dialog.NumOfDialogs);
		Assert.Same(second, handedOn);

		// ResetStack closes every open dialog, and the wait lets their hiding finish.
		Dialog.ResetStack();
		PlayerLoop.Wait(1.5f);
		Assert.Equal(0, Dialog.NumOfDialogs);
		Assert.False(pause.activeSelf);
		Assert.False(modalGo.activeSelf);
	}

	[Fact]
	public void StoryBoardPostsStoryBoardFinishedWhenItsFramesEnd()
	{
		PlayerLoop.Reset();
		NotificationCenter.Reset_USE_ONLY_FOR_UNIT_TESTS();
		new GameObject("Fader", typeof(UISprite), typeof(SceneFader));
		int finished = 0;
		NotificationCenter.AddListener(note => finished++, NotificationType.StoryBoardFinished);
		var go = new GameObject("StoryBoard");
		var storyBoard = go.AddComponent<StoryBoard>();
		storyBoard.frames = new[] { new GameObject("Frame1"), new GameObject("Frame2") };
		// Two frames of one second each: at 1.5 seconds the second frame shows, and by 2.5 both
		// have ended.
		storyBoard.secondsPerFrame = 1f;

		PlayerLoop.Wait(1.5f);
		Assert.Equal(0, finished);
		Assert.True(storyBoard.frames[1].activeSelf);
		PlayerLoop.Wait(1f);
		Assert.Equal(1, finished);
		// Unity's overloaded == reports the destroyed storyboard as null.
		Assert.True(go == null);
	}

	[Fact]
	public void ChestAwardsItsWeightedPrizeIntoTheInventoryOnce()
	{
		PlayerLoop.Reset();
		NotificationCenter.Reset_USE_ONLY_FOR_UNIT_TESTS();
		PlayerPrefs.DeleteAll();
		// Analytics, once started by an earlier test, reads the duel and endless managers; the duel one the social one.
		new GameObject("Managers", typeof(LeanplumWrapper), typeof(InventoryManager), typeof(SocialManager), typeof(MultiplayerManager), typeof(EndlessModeManager));
		PlayerLoop.Wait(1);
		var inventory = GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
		// A zero weight is never drawn, so only the bombs can come out.
		GameplaySettings.Instance.silverChest = new[]
		{
			new ChestLoot { prize = new ChestPrizeData { item = TypocalyptoInventoryItem.joker, count = 9 }, weight = 0 },
			new ChestLoot { prize = new ChestPrizeData { item = TypocalyptoInventoryItem.beginWithBomb, count = 2 }, weight = 5 }
		};
		// Counts are taken before the chest opens, so only its award is measured.
		int bombs = inventory.GetItemCount(TypocalyptoInventoryItem.beginWithBomb);
		int jokers = inventory.GetItemCount(TypocalyptoInventoryItem.joker);
		int selected = 0;
		NotificationCenter.AddListener(note => selected++, NotificationType.ChestPrizeSelected);

		var chestGo = new GameObject("Chest", typeof(ScreenBase), typeof(Dialog));
		var chest = chestGo.AddComponent<OpenChestDialog>();
		// Wires only the fields the chest uses: no chest parts and one close button.
		chest.chestParts = new Renderer[0];
		chest.title = Label(chestGo, "Title");
		chest.buttons = new[] { new GameObject("Close") };
		var scroll = chestGo.AddComponent<ChestPrizesScrollAnimation>();
		var slots = new ChestPrize[4];
		for (int i = 0; i < slots.Length; i++)
		{
			var slot = new GameObject("Prize" + i);
			slot.transform.parent = chestGo.transform;
			// The slots are placed 300 apart, at x = -300, 0, 300 and 600.
			slot.transform.localPosition = new Vector3(300 * (i - 1), 0, 0);
			slots[i] = slot.AddComponent<ChestPrize>();
			slots[i].icon = slot.AddComponent<UISprite>();
			slots[i].countLabel = Label(slot, "Count");
		}
		scroll.prize0 = slots[0]; scroll.prize1 = slots[1]; scroll.prize2 = slots[2]; scroll.prize3 = slots[3];

		chest.Show(ChestType.silver);
		// Fifteen seconds cover the scroll and the award.
		PlayerLoop.Wait(15);

		// Exactly one prize is selected, only the two bombs are added, and the close button shows
		// at the end.
		Assert.Equal(1, selected);
		Assert.Equal(bombs + 2, inventory.GetItemCount(TypocalyptoInventoryItem.beginWithBomb));
		Assert.Equal(jokers, inventory.GetItemCount(TypocalyptoInventoryItem.joker));
		Assert.True(chest.buttons[0].activeSelf);
	}
}
