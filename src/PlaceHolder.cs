using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One square of the board grid, at gridCoord within puzzleGrid.
/// </summary>
public abstract class PlaceHolder : MonoBehaviour {
    private int levelWeight = 1;
    protected Vector3 _size;

    public List<Vector3> corners = new List<Vector3>();
    [HideInInspector]
    public UIButton uiButton; //when a matched tile floats up a transparent tile will be moved behind it and clickable

    [HideInInspector]
    public int pathSearchOffset;

    public string tileHolderName;
    public bool hasBorder = true;

    public PlaceHolderType _holderType;

	public GridVector gridCoord; 

    public PuzzleGrid puzzleGrid;

    public PlaceHolderType HolderType
    {
        get
        {
            return _holderType;
        }
		protected set {
			_holderType = value;
		}
    }

    public virtual int LevelWeight {
        get {
            return levelWeight;
        }
        set {
            // Clamp01 is applied before the int cast, so the weight is only ever 0 or 1: 5 gives
            // 1, and -3 gives 0.
            levelWeight = (int) Mathf.Clamp01(value);
        }
    }

	protected virtual void Awake() {
		uiButton = GetComponent<UIButton>();
	}
	
	public virtual void OnMatchNeighbour(float delay = 0) {
	}

    public virtual bool IsImmovable() {
        return _holderType == PlaceHolderType.Blocker || _holderType == PlaceHolderType.InvisibleBlocker;
    }

    //returns a score for the movement.  Low scores mean the path is less efficient and should be used if there are alternatives
    public abstract float GetMovementScore(PlaceHolder placeHolder, float movementPenalty);
}
