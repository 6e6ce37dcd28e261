/*
 * Entering this state shows the shuffling notification and asks the owner to shuffle the tiles; no
 * transition is set here, and exit and update do nothing.
 */
using UnityEngine;

public class ShuffleTilesState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID> {
    public ShuffleTilesState() {
        stateID = TilePuzzleStateID.ShuffleTiles;
    }

    public override void OnEnter ()
    {
    	NotificationCenter.Post(NotificationType.UI_LevelNotification, Localization.Get("levelNotification.shuffling"));
    	owner.ShuffleTiles();
    }

    public override void OnExit ()
    {
    }

    public override void OnUpdate ()
    {
    }
}
