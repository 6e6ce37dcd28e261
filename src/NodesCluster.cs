/*
 * Plays or stops looping rain for the island currently in view while the map is zoomed in,
 * depending on whether that island's tribe is still locked. The zoom state comes from map
 * notifications, and the island number is parsed from the GameObject name.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class NodesCluster : MonoBehaviour
{
    private int _islandNumber;

    public int IslandNumber
    {
        get
        {
            // Parsed from the text after "Island", e.g. "Island7" → 7. The value 0 doubles as "not
            // yet parsed".
            if (_islandNumber == 0)
            {
                _islandNumber = int.Parse(name.Substring("Island".Length));
            }
            return _islandNumber;
        }
    }

    private const float DELAY_PER_NODE = 0.05f;
    private const float ANIM_TIME = 0.5f;
    private bool _isZoomedIn;

    void Awake()
    {
        NotificationCenter.AddListener(OnMapZoomedIn, NotificationType.MapZoomedIn);
        NotificationCenter.AddListener(OnMapZoomedOut, NotificationType.MapZoomedOut);
    }

    void OnDestroy()
    {
        // If we are just exiting the app, there's no point in following this logic.
        if (App.isQuitting == true)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnMapZoomedIn, NotificationType.MapZoomedIn);
        NotificationCenter.RemoveListener(OnMapZoomedOut, NotificationType.MapZoomedOut);
    }

    void Update()
    {
        // Don't process if we are zoomed out
        if (!_isZoomedIn)
        {
            return;
        }
        if (IslandNumber > GameConstants.NUM_OF_ISLANDS)
        {
            return;
        }
        // The visible island index is 0-based and IslandNumber is 1-based, so island 7 reacts when
        // index 6 is visible. It counts as locked when 6 exceeds NumOfUnlockedCharacters.
        if (MapViewManager.Instance.CurrentVisibleIslandIndex == IslandNumber - 1)
        {
            bool isLockedTribe = IslandNumber-1 > StatsManager.NumOfUnlockedCharacters;
            if (isLockedTribe)
            {
                SoundManager.Loop(SoundEvent.Rain, 2f);
            }
            else
            {
                SoundManager.Stop(SoundEvent.Rain, 1f);
            }
        }
    }

    void OnMapZoomedIn(Notification note)
    {
        _isZoomedIn = true;
    }

    void OnMapZoomedOut(Notification note)
    {
        _isZoomedIn = false;
    }
}
