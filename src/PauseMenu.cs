/*
 * Fills the pause screen each time it is enabled and handles its buttons. In endless mode it shows
 * the round number instead of objectives. Otherwise it copies objective states and remaining
 * counts from the HUD, lights stars by score, logs a pause event and starts a title that
 * alternates every three seconds. The quit and restart buttons open a confirmation dialog whose
 * confirm callback clears the pause flag before leaving the level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PauseMenu : MonoBehaviour
{
    public UILabel pauseLabel;
    public ScoreObjectiveHudItem objectiveScoreHudItem;
    public ObjectiveHudItem[] objectiveHudItems;            // just there to get the remaining counter text
    public ObjectiveSummaryScore objectiveSummaryScore;
    public ObjectiveSummaryItem[] objectiveSummaries;
    public Transform objectivesTransform;
    public GameObject star1On;
    public GameObject star2On;
    public GameObject star3On;
	public GameObject phoenixGodForEndlessMode;
	public GameObject endlessModeGameObject;
	public UILabel roundCountLabel;
	
    private void OnEnable()
    {
        pauseLabel.alpha = 1;
        pauseLabel.text = Localization.Get("pause.title2");

		if(EndlessModeManager.Instance.IsPlayingEndlessMode) {
			phoenixGodForEndlessMode.SetActive(true);
			objectivesTransform.gameObject.SetActive(false);
			endlessModeGameObject.SetActive(true);
			roundCountLabel.text = EndlessModeManager.Instance.RoundNumber.ToString();			
		} else {
	        phoenixGodForEndlessMode.SetActive(false);
	        objectivesTransform.gameObject.SetActive(true);
			endlessModeGameObject.SetActive(false);
	
	        StartCoroutine(ChangeTitlePeriodicallyCoroutine());
	
	        // Update objectives
	        LevelObjective[] objectives = TilePuzzleController.Instance.Objectives;
	        // All summaries are hidden first, then only as many as there are objectives are shown,
	        // using the same indices as objectiveHudItems.
	        for (byte i = 0; i < objectiveSummaries.Length; i++) {
	            objectiveSummaries[i].gameObject.SetActive(false);
	        }
	        for (byte i = 0; i < objectives.Length; i++) {
	            objectiveSummaries[i].gameObject.SetActive(true);
	            objectiveSummaries[i].SetObjective(objectives[i], i);
	            objectiveSummaries[i].remainingLabel.text = objectiveHudItems[i].remainingLabel.text;
	        }
	        // The score count is copied at end of frame rather than now, so it reads the HUD text
	        // as it stands after this frame's updates.
	        StartCoroutine(UpdateScoreRemainingCoroutine());
	
	        // Same 115-unit layout as the objectives reminder: two objectives shift the block by
	        // -57.5.
	        int numItemsToHide = 3 - objectives.Length;
	        objectivesTransform.localPosition = new Vector3(0, -numItemsToHide * 115f / 2f);
	
	        int score = StatsManager.GetScore();
	        LevelTemplate currentLevel = TilePuzzleController.Instance.CurrentLevel;
	        star1On.SetActive(false);
	        star2On.SetActive(false);
	        star3On.SetActive(false);
	        // Each star is tested on its own, e.g. a score between the silver and gold thresholds
	        // lights star1 and star2.
	        if (score >= currentLevel.bronzeThreshold) { star1On.SetActive(true); }
	        if (score >= currentLevel.silverThreshold) { star2On.SetActive(true); }
	        if (score >= currentLevel.goldThreshold) { star3On.SetActive(true); }
	
	        Mixpanel.SendEvent("Level", "action", "Paused", "words_spelled", StatsManager.WordsSpelledAsCSV, "words_score", StatsManager.WordsSpelledScoresAsCSV);
		}
	}

    private IEnumerator UpdateScoreRemainingCoroutine()
    {
        yield return new WaitForEndOfFrame();

        objectiveSummaryScore.remainingLabel.text = objectiveScoreHudItem.remaining.text;
    }

    public void OnResumePlayingButtonMsg()
    {
        GameInput.IsGamePaused = false;
    }

    public void OnGoToMapButtonMsg()
    {
        ModalDialogInfo dialogInfo = new ModalDialogInfo(
            "quitLevelDialog.title",
            "quitLevelDialog.text",
            "button.ok", "button.cancel",
            delegate()
            {
                OnResumePlayingButtonMsg();
				
				// Endless mode closes this dialog and submits the score before returning to the
				// main menu; levels go to the map.
				if(EndlessModeManager.Instance.IsPlayingEndlessMode) {
					GetComponent<Dialog>().ClosedByPlayerMsg();
					FacebookHelper.Instance.SubmitScore();
					MenuManager.Instance.OnExitToMainMenuButtonClickedMsg();
				} else {
                	MenuManager.Instance.OnExitToMapClickedMsg();
				}
            });
        NotificationCenter.Post(NotificationType.UI_ShowModalDialog, dialogInfo);
    }

    public void OnRestartButtonMsg()
    {
        ModalDialogInfo dialogInfo = new ModalDialogInfo(
            "quitLevelDialog.title",
            "quitLevelDialog.text",
            "button.ok", "button.cancel",
            delegate()
            {
                OnResumePlayingButtonMsg();
                // Restart closes this dialog itself before restarting, unlike the map path for
                // normal levels.
                GetComponent<Dialog>().ClosedByPlayerMsg();
				
				MenuManager.Instance.OnRestartButtonClickedMsg();
            });
        NotificationCenter.Post(NotificationType.UI_ShowModalDialog, dialogInfo);
    }

    private IEnumerator ChangeTitlePeriodicallyCoroutine()
    {
        int levelIndex = LevelLauncher.Instance.CurrentLevelIndex;
        int levelNumber = levelIndex + 1;
        int i = 0;

        // Loops until the coroutine stops, which Unity does when this GameObject is deactivated or
        // destroyed.
        while (true)
        {
            i++;

            // realtimeSinceStartup ignores Time.timeScale, so this three-second wait advances even
            // if the time scale is zero.
            float timeToContinue = Time.realtimeSinceStartup + 3;
            while (Time.realtimeSinceStartup < timeToContinue)
            {
                yield return null;
            }

            // Runs after the 0.25 s fade-out and reads i then; i=1 sets title2 again, i=2 shows
            // title1 with the level number, and so on, alternating.
            Action onComplete = delegate()
            {
                if (i % 2 == 0)
                {
                    pauseLabel.text = string.Format(Localization.Get("pause.title1"), levelNumber);
                }
                else
                {
                    pauseLabel.text = Localization.Get("pause.title2");
                }
                pauseLabel.FadeTo(1, 0.25f);
            };

            pauseLabel.FadeTo(0, 0.25f, 0, onComplete);
        }
    }
}
