/*
 * Builds the board from a LevelTemplate and answers coordinate queries about it. CreatePuzzleGrid
 * fixes an 8 by 8 size, then Initialize creates one holder per level entry through
 * CreatePlaceHolder. CreatePlaceHolder parents the holder, positions it with GridToWorld and files
 * it into the lookup arrays. Three flat arrays share the index y * columns + x: placeHolders for
 * all holders, tilePlaceHolders for tile holders plus one extra row at y == rows, and
 * maskPlaceHolders for invisible blockers and pass-throughs. Row, column, shell and neighbour
 * queries read these arrays, and ChangeToBlockerPlaceHolder swaps a holder in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleGrid : MonoBehaviour
{
    public float tileWidth;
    /// <summary>
    /// Arrays and IsValidGridPosition include y == rows, while row, column, shell and neighbour
    /// queries stop at rows - 1.
    /// </summary>
    const int OFFSET_HOLDER = 1; //offset holder defines the blob at the bottom and what it's width and height should be
    public float spacing;

    public int columns;
    public int rows;

    public PlaceHolder[] placeHolders;
    public TilePlaceHolder[] tilePlaceHolders; //for checking matches on tiles
	public PlaceHolder[] maskPlaceHolders;

    private Dictionary<string, PlaceHolder> _placeHolderPrefabDictionary;

    public List<TilePlaceHolder> bufferPlaceHolders = new List<TilePlaceHolder> ();


    private LevelTemplate _level;
    /// <summary>
    /// Scratch sets and the one-element array are reused to avoid allocations, so adjacency queries
    /// must not run inside one another.
    /// </summary>
    private HashSet<PlaceHolder> _tmpMatchSet = new HashSet<PlaceHolder>();
    private HashSet<PlaceHolder> _tmpPlaceHolderSet = new HashSet<PlaceHolder>();

    private GridVector[] _searchVector = new GridVector[] {
        new GridVector(1, 0),
        new GridVector(-1, 0),
        new GridVector(0, 1),
        new GridVector(0, -1)
    };

    private TilePlaceHolder[] _tmpPlaceHolderArrayOfOne = new TilePlaceHolder[1];

    /// <summary>
    /// columns and rows are set before Initialize because it sizes the arrays from them;
    /// SetPosition runs last as it uses tileWidth and rows.
    /// </summary>
    public static PuzzleGrid CreatePuzzleGrid(float tileWidth, float spacing, LevelTemplate level, Dictionary<string, PlaceHolder> placeHolderPrefabDictionary, Transform anchorTransform)
    {
        
        GameObject gridGo = new GameObject("PuzzleGrid");
        PuzzleGrid grid = gridGo.AddComponent<PuzzleGrid>();
        grid._level = level;
        grid.tileWidth = tileWidth;
        grid.columns = 8;
        grid.rows = 8;

        grid.spacing = spacing;
        grid._placeHolderPrefabDictionary = placeHolderPrefabDictionary;
        grid.Initialize();
        grid.SetPosition(anchorTransform);

        return grid;
    }

    private void Initialize ()
    {
        // Holders are stored in level-list order, while GetPlaceHolder and SetPlaceHolder index by
        // y * columns + x, so coordinate lookups rely on the level listing one holder per cell in
        // that row-major order.
        List<PlaceHolderInfo> placeHolders = _level.placeHolders;
        this.placeHolders = new PlaceHolder[placeHolders.Count];

        // 8 columns times 9 rows gives 72 slots; cells without a tile holder stay null.
        this.tilePlaceHolders = new TilePlaceHolder[columns * (rows + OFFSET_HOLDER)];
		// Sized like placeHolders but indexed by coordinate; cells without a mask holder stay
		// null.
		this.maskPlaceHolders = new PlaceHolder[this.placeHolders.Length];
        for ( int i = 0; i < this.placeHolders.Length; i++ ) {
            PlaceHolderInfo placeHolderInfo = placeHolders [ i ];

            PlaceHolder placeHolder = CreatePlaceHolder (placeHolderInfo.placeHolderType, placeHolderInfo.coordinates);
            this.placeHolders [ i ] = placeHolder;
            if ( placeHolderInfo.isChained ) {
                ((TilePlaceHolder)placeHolder).IsChained = placeHolderInfo.isChained;
            }

            if( !string.IsNullOrEmpty(placeHolderInfo.startAsLetter) )
            {
				string letter = null;
				// A language outside these cases leaves letter null, and null is still assigned.
				switch(Localization.language) {
					case "English":
					 letter = placeHolderInfo.startAsLetter;
					break; 
				    case "French":
						letter = placeHolderInfo.startAsLetterFrench;
					break;
				    case "Italian":
						letter = placeHolderInfo.startAsLetterItalian;
					break; 
					case "German":
						letter = placeHolderInfo.startAsLetterGerman;
					break;
					case "Spanish":
						letter = placeHolderInfo.startAsLetterSpanish;
					break;
					case "Portuguese":
						letter = placeHolderInfo.startAsLetterPortuguese;
					break;
				    case "Russian":
						letter = placeHolderInfo.startAsLetterRussian;
					break;
				}
                ((TilePlaceHolder)placeHolder).startAsLetter = letter;
            }

            // Runs after CreatePlaceHolder has set the level's default tier count, so a positive
            // override replaces it and zero or less keeps the default.
            if(placeHolder.HolderType == PlaceHolderType.Blocker && placeHolderInfo.blockerTierOverride > 0) {
                ((BlockerPlaceHolder) placeHolder).TiersLeft = placeHolderInfo.blockerTierOverride;
            }
        }
    }

    private PlaceHolder CreatePlaceHolder (PlaceHolderType placeHolderType, GridVector gridCoord)
    {
        // Prefabs are keyed by the enum name; a missing key makes the dictionary indexer throw
        // KeyNotFoundException.
        string prefabName = placeHolderType.ToString();
        PlaceHolder ph = (PlaceHolder)GameObject.Instantiate(_placeHolderPrefabDictionary[prefabName]);
        const string cloneText = "(Clone)";
        // Unity appends (Clone) to instantiated names; removing it leaves the prefab's name.
        ph.name = ph.name.Remove(ph.name.IndexOf(cloneText), cloneText.Length);
        ph.puzzleGrid = this;
		ph.gridCoord = gridCoord;

        Transform tr = ph.transform;
        tr.parent = this.transform;
        tr.localPosition = GridToWorld (gridCoord);
        tr.localScale = Vector3.one;
		if(ph is TilePlaceHolder) {
			//making heavy use of the grid structure so going to store this here to avoid multiple loops over the same structure
			TilePlaceHolder tilePH = (TilePlaceHolder) ph;
			SetTilePlaceHolder(tilePH.gridCoord, tilePH);
			if(tilePH.isBuffer) {
				bufferPlaceHolders.Add(tilePH);
			}
		}
		
		if(ph is InvisibleBlockerPlaceHolder || ph is PassThroughPlaceHolder) {
			SetMaskPlaceHolder(ph.gridCoord, ph);
		}

        if(ph is BlockerPlaceHolder) {
            ((BlockerPlaceHolder)ph).TiersLeft = _level.numOfTiersForBlockers;
        }
		
        return ph;
    }
	
    public void SetPosition(Transform anchor)
    {
        transform.parent = anchor;
        // Places the grid relative to the anchor: with tileWidth 100 and 8 rows, y = -(400 - 50) =
        // -350, so row 0 sits at -350; spacing is not used here.
        transform.localPosition = new Vector3(0f, -(tileWidth * rows / 2f - tileWidth / 2f), 200f);
    }

    public Vector3 GridToWorld(GridVector tilePosition)
    {

        // Columns are centred on x = 0 and rows climb from y = 0. With tileWidth 100 and spacing
        // 10, the step is 110 and the offset 385, so column 0 maps to -385, column 7 to 385 and
        // row 2 to y = 220.
        float newTileWidth = tileWidth + spacing;

        float offset = (newTileWidth * (columns-1)) / 2f;
        float x = tilePosition.x * newTileWidth - offset;
        float y = (tilePosition.y) * newTileWidth;

        return new Vector3(x, y, 0f);
    }

    public void SetPlaceHolder( GridVector gridVector, PlaceHolder placeHolder)
	{
		SetPlaceHolder( gridVector.x, gridVector.y, placeHolder);
	}

    public void SetPlaceHolder(int x, int y, PlaceHolder placeHolder)
    {
        int placeHolderIndex = y * columns + x;
        placeHolders[placeHolderIndex] = placeHolder;
    }

    public PlaceHolder GetPlaceHolder(int x, int y)
    {
		return GetPlaceHolder(new GridVector(x,y));
	}
	
	public PlaceHolder GetPlaceHolder(GridVector gridVector)
	{
        int placeHolderIndex = gridVector.y * columns + gridVector.x;

        return placeHolders[placeHolderIndex];
    }
	
	public bool IsValidGridPosition(GridVector gridVector)
	{
		bool isValidGridPosition = true;
		
		// x must lie in 0..columns-1 and y in 0..rows, the last being the offset row.
		isValidGridPosition = isValidGridPosition && (gridVector.x >= 0 && gridVector.x < columns);
		isValidGridPosition = isValidGridPosition && (gridVector.y >= 0 && gridVector.y < rows + OFFSET_HOLDER);
		
		return isValidGridPosition;
	}

    public void SetMaskPlaceHolder( GridVector gridVector, PlaceHolder placeHolder) {
        SetMaskPlaceHolder( gridVector.x, gridVector.y, placeHolder);
    }

    public void SetMaskPlaceHolder( int x, int y, PlaceHolder placeHolder) {
        int placeHolderIndex = y * columns + x;
        maskPlaceHolders [ placeHolderIndex ] = placeHolder;
    }

    public PlaceHolder GetMaskPlaceHolder( int x, int y) {
        return GetMaskPlaceHolder( new GridVector(x,y));
    }

    public PlaceHolder GetMaskPlaceHolder( GridVector gridVector) {
        int placeHolderIndex = gridVector.y * columns + gridVector.x;

        return maskPlaceHolders [ placeHolderIndex ];
    }

    public void SetTilePlaceHolder(GridVector gridVector, TilePlaceHolder tilePlaceHolder)
    {
        SetTilePlaceHolder(gridVector.x, gridVector.y, tilePlaceHolder);
    }

    public void SetTilePlaceHolder(int x, int y, TilePlaceHolder tilePlaceHolder)
    {
        int placeHolderIndex = y * columns + x;
        tilePlaceHolders[placeHolderIndex] = tilePlaceHolder;
    }

    public TilePlaceHolder GetTilePlaceHolder(GridVector gridVector)
    {
        return GetTilePlaceHolder(gridVector.x, gridVector.y);
    }

    public TilePlaceHolder GetTilePlaceHolder(int x, int y)
    {
        // The only getter with a range check: out-of-range coordinates and empty cells both return
        // null.
        if ( !IsValidGridPosition( new GridVector(x,y))) {
            return null;
        }
        int placeHolderIndex = y * columns + x;

        return tilePlaceHolders[placeHolderIndex];
    }
	
	public TilePlaceHolder[] GetShellPlaceHolders(GridVector gridCoord) {
		return GetShellPlaceHolders( gridCoord, 1);
	}
    /// <summary>
    /// Collects the (2r+1) by (2r+1) square around gridCoord, centre included, skipping off-board
    /// cells, the offset row and empty cells; radius 1 at corner (0,0) yields at most 4.
    /// </summary>
    public TilePlaceHolder[] GetShellPlaceHolders(GridVector gridCoord, int radius) {
        List<TilePlaceHolder> shell = new List<TilePlaceHolder>();
        for ( int x = gridCoord.x - radius; x <= gridCoord.x + radius; x ++ ) {
			for ( int y = gridCoord.y -radius; y <= gridCoord.y + radius; y ++ ) {
				if ( x < 0 ||  x >= columns || y < 0 || y >= rows ) {
					continue;
				}
                TilePlaceHolder ph = GetTilePlaceHolder(x, y);
                if (ph != null) {
                    shell.Add(ph);
                }
			}
		}

        return shell.ToArray();
	}
	
	public TilePlaceHolder[] GetRowPlaceHolders(int r) {
		TilePlaceHolder[] placeHolders = new TilePlaceHolder[columns];
		// An out-of-range row gives an array of nulls; in-range results can also hold nulls for
		// empty cells.
		if ( r < 0 ||  r >= rows ) {
			return  placeHolders;
		}
		
		for ( int x = 0; x < columns; x++) {
            placeHolders[x] = GetTilePlaceHolder(x, r);
		}
		return placeHolders;
	}
	
	public TilePlaceHolder[] GetColumnPlaceHolders(int c) {
		TilePlaceHolder[] placeHolders = new TilePlaceHolder[rows];
		if ( c < 0 || c >= columns ) {
			return placeHolders;
		}
		
		for (int y = 0; y < rows; y++) {
            placeHolders[y] = GetTilePlaceHolder(c, y);
		}
		return placeHolders;
	}
	
	public PlaceHolder[] GetAdjacentTiles(TilePlaceHolder placeHolder) {
		// The shared one-element array is overwritten on each call; only the returned array is
		// new.
		_tmpPlaceHolderArrayOfOne[0] = placeHolder;
		return GetAdjacentTiles(_tmpPlaceHolderArrayOfOne);
	}
	
	public PlaceHolder[] GetAdjacentTiles(TilePlaceHolder[] placeHolders) {
        _tmpPlaceHolderSet.Clear();
        GetAdjacentTilesIntoPlaceHolderSet(placeHolders, _tmpPlaceHolderSet);
        // Results come from a HashSet, so duplicates are dropped and order is not defined.
        PlaceHolder[] adjacentTiles = new PlaceHolder[_tmpPlaceHolderSet.Count];
        _tmpPlaceHolderSet.CopyTo(adjacentTiles);
        return adjacentTiles;
    }

    public PlaceHolder[] GetAdjacentTiles(TilePlaceHolder[][] matchGroups)
    {
        _tmpPlaceHolderSet.Clear();

        for(int i = 0; i < matchGroups.Length; ++i)
        {
            TilePlaceHolder[] match = matchGroups[i];
            GetAdjacentTilesIntoPlaceHolderSet(match, _tmpPlaceHolderSet);
        }

        PlaceHolder[] adjacentTiles = new PlaceHolder[_tmpPlaceHolderSet.Count];
        _tmpPlaceHolderSet.CopyTo(adjacentTiles);
        return adjacentTiles;
    }

    private void GetAdjacentTilesIntoPlaceHolderSet(TilePlaceHolder[] placeHolders, HashSet<PlaceHolder> placeHolderSet)
    {
        // clean up and populate temp match set first
        _tmpMatchSet.Clear();
        for(int j = 0; j < placeHolders.Length; ++j)
        {
            _tmpMatchSet.Add(placeHolders[j]);
        }

        // Each input's four orthogonal neighbours are added once, unless they are inputs
        // themselves; a group at (2,2) and (3,2) yields up to six cells.
        foreach(TilePlaceHolder placeHolder in _tmpMatchSet)
        {
            for(int i = 0; i < _searchVector.Length; ++i)
            {
                GridVector vector = _searchVector[i];
                // GetPlaceHolder() doesn't do any range checks
                GridVector gridVector = placeHolder.gridCoord + vector;
                if(IsValidGridPosition(gridVector))
                {
                    PlaceHolder adjacentPlaceHolder = GetPlaceHolder(gridVector);
                    // gridVector.y < rows drops the offset row that IsValidGridPosition still
                    // allows.
                    if(gridVector.y < rows && !placeHolderSet.Contains(adjacentPlaceHolder) && !_tmpMatchSet.Contains(adjacentPlaceHolder))
                    {
                        placeHolderSet.Add(adjacentPlaceHolder);
                    }
                }
            }
        }
    }

	public PlaceHolder ChangeToBlockerPlaceHolder(PlaceHolder oldPlaceHolder) {
		return ChangePlaceHolder(oldPlaceHolder, PlaceHolderType.Blocker);
	}
	
	/// <summary>
	/// The replacement is created at the same coordinate and swapped into placeHolders by
	/// reference. An old holder missing from the array leaves it unchanged. Any tile on a tile
	/// holder is uncoloured and despawned before the old GameObject is destroyed.
	/// </summary>
	private PlaceHolder ChangePlaceHolder(PlaceHolder oldPlaceHolder, PlaceHolderType placeHolderType) {
		PlaceHolder newPlaceHolder = CreatePlaceHolder(placeHolderType, oldPlaceHolder.gridCoord);
        int placeHolderIndex = Array.IndexOf(placeHolders, oldPlaceHolder);
        if ( placeHolderIndex != -1) {
            placeHolders[placeHolderIndex] = newPlaceHolder;
        }
		
		if(oldPlaceHolder is TilePlaceHolder) {
			TilePlaceHolder tilePlaceHolder = (TilePlaceHolder) oldPlaceHolder;
			if(tilePlaceHolder.tile != null) {
				tilePlaceHolder.UnSetColor();
				tilePlaceHolder.tile.Despawn();
			}
		}

		Destroy(oldPlaceHolder.gameObject);

		return newPlaceHolder;
	}
	
	public List<PlaceHolder> GetPlaceHoldersOfType(PlaceHolderType type) {
		List<PlaceHolder> placeHolders = new List<PlaceHolder>();
		// Linear scan in stored order.
		for( int i = 0; i < this.placeHolders.Length; i ++ ) {
			PlaceHolder ph = this.placeHolders[i];
			if ( ph.HolderType == type) {
				placeHolders.Add(ph);
			}
		}
		
		return placeHolders;
	}
}
