/*
 * Resolves matches on the board. It finds all matches, notifies their neighbours and queues the
 * matched tiles for deletion. It then removes them and spawns special tiles where the matches call
 * for one: a place holder shared by two matches becomes a Bomb, a run of 4 a Striped tile, and a
 * run of 5 to 9 a SuperBomb. OnEnter uses the match count, the controller's just-removed flag and
 * the just-dropped count to choose between FoundMatches and FoundNoMatches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProcessTilesState : FSMState<TilePuzzleController, TilePuzzleTransition, TilePuzzleStateID> {
	public ProcessTilesState() {
		stateID = TilePuzzleStateID.ProcessTilesState;
	}
	
	public override void OnEnter ()
	{
		int numMatch = ProcessMatches(true);
		
		// The running total on the owner grows with each pass.
		owner.matchesFound += numMatch;
		
		// Another pass is requested while anything changed: matches were found now, tiles were
		// just removed, or tiles were just dropped. The removed flag is cleared here so that it
		// causes only one extra pass.
		if(numMatch > 0 || 
		   TilePuzzleController.Instance.hasJustRemovedTiles ||
		   DropTilesState.tilesJustDroppedCount > 0) {
			TilePuzzleController.Instance.hasJustRemovedTiles = false;
			owner.SetTransition(TilePuzzleTransition.FoundMatches);
		} else {
			owner.SetTransition(TilePuzzleTransition.FoundNoMatches);
		}
	}
	
	public override void OnExit ()
	{
	}

	public override void OnUpdate ()
	{	
	}

	/// <summary> Processes the matches and turns them into tiles if necessary.
	/// returns number of matches.</summary>
	protected int ProcessMatches(bool isAuto) {
		TileColor colorOfRemovedTile = TileColor.Unset;
		TilePlaceHolder tilePlaceHolderForCreation = null;
		
		
		TilePlaceHolder[][] matches = owner.tileMatcher.GetMatches();
		
		// matches3 holds runs of exactly 3 and matches4Up holds runs of 4 to 9; each group is
		// handled in its own block below.
		TilePlaceHolder[][] matches3 = TileMatcher.FilterMatches(matches, 
		                                                         new int[]{ 3 });
		TilePlaceHolder[][] matches4Up = TileMatcher.FilterMatches(matches, 
		                                                           new int[]{ 4, 5, 6, 7, 8, 9 });
		
		List<TileCreateInfo> tileCreations = new List<TileCreateInfo>();
		
		// Every place holder next to a match is notified before any tile is removed, and path
		// weights are updated after that.
		PlaceHolder[] neighbouringTiles = owner.puzzleGrid.GetAdjacentTiles(matches);

		for(int i=0;i<neighbouringTiles.Length;i++) {
			neighbouringTiles [i].OnMatchNeighbour(0.5f);
		}

		owner.UpdatePathWeights ();

		if(matches != null && matches.Length > 0) {
			StatsManager.AddNumMatches(matches.Length);
			// For each matched place holder at an intersection that still has a tile, a Bomb is
			// planned in that tile's color, or in its color before conversion if it is a letter.
			// If an equal entry is already in tileCreations, the current match is appended to that
			// entry's match so particles later come from both.
			List<TilePlaceHolder> intersections = GetIntersections(matches);
			//	Special Tile Creations For Intersections
			for(int i=0;i<matches.Length;i++) {
				TilePlaceHolder[] match = matches[i];
				for(int j=0;j<match.Length;j++) {
					TilePlaceHolder m = match[j];
					Tile t = m.tile;
					
					if(intersections.Contains(m) && t != null){						
						TileCreateInfo tileCreateInfo = new TileCreateInfo(){
							tilePlaceHolder = m,
							tileType = t.IsLetter?t.PrevTileColorBeforeConvertingToLetter :t.tileColor,
							tileMode = TileMode.Bomb,
							match = match
						};
						
						if(!tileCreations.Contains(tileCreateInfo)) {							
							tileCreations.Add(tileCreateInfo);
							SoundManager.Play(SoundEvent.SpecialTileAppear);
						} else {
							for(int k=0;k<tileCreations.Count;k++) {
								if(tileCreations[k].Equals(tileCreateInfo)) {
									var prevTi = tileCreations[k];
									var prevMatch = tileCreations[k].match;
									TilePlaceHolder[] newMatch = new TilePlaceHolder[prevMatch.Length +  match.Length];
									
									Array.Copy(prevMatch, newMatch, prevMatch.Length);
									Array.Copy(match, 0, newMatch, prevMatch.Length, match.Length);
									
									prevTi.match = newMatch; 
								}
							}
						}
					}				
				}
			}
		}
		
		if(matches4Up != null && matches4Up.Length > 0) {
			for(int i=0;i<matches4Up.Length;i++) {
				TilePlaceHolder[] match = matches4Up[i];
				
				//will eventually contain 4 to 9
				tilePlaceHolderForCreation = TilePlaceHolder.GetRecentTilePlaceHolder(match);
				
				// The color of the first match entry that has a tile becomes the color of the
				// Striped tile.
				for(int j=0;j<match.Length;j++) {
					if(match[j].tile == null) 
						continue;
					colorOfRemovedTile = match[j].tile.tileColor;
					break;
				}
				
				for(int j=0;j<match.Length;j++) {
					TilePlaceHolder tilePlaceHolder = match[j];
					Tile prevTile = tilePlaceHolder.tile;
					if(prevTile != null) {
						owner.QueueTileForDeletion(prevTile);
					}
				}
				int numMatched = match.Length;
				
				// A run of 4 adds a Striped entry only when no equal entry exists, and scores 4
				// only in that case. A run of 5 to 9 removes any equal entry, adds a SuperBomb and
				// scores 5.
				switch(numMatched) {
				case 4:
					if(tilePlaceHolderForCreation == null) {
						break;
					}
					TileCreateInfo tci = new TileCreateInfo(){
						tilePlaceHolder = tilePlaceHolderForCreation,
						tileType = colorOfRemovedTile,
						tileMode = TileMode.Striped,
						match = match
					};
					
					if(!tileCreations.Contains(tci)) {
						tileCreations.Add(tci);
						SoundManager.Play(SoundEvent.SpecialTileAppear);
					} else {
						break;
					}
					
					StatsManager.AddToScore(StatType.Match4, 4, 
					                        TilePuzzleController.GetMatchPivot(match));
					
					break;
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					
					if(tilePlaceHolderForCreation == null) {
						break;
					}
					tci = new TileCreateInfo(){
						tilePlaceHolder = tilePlaceHolderForCreation,
						tileType = TileColor.Unset,
						tileMode = TileMode.SuperBomb,
						match = match
					};
					
					if(tileCreations.Contains(tci)) {
						tileCreations.Remove(tci);
					}
					tileCreations.Add(tci);
					
					SoundManager.Play(SoundEvent.SpecialTileAppear);
					
					
					StatsManager.AddToScore(StatType.Match5, 5, 
					                      TilePuzzleController.GetMatchPivot(match));
					break;
				}
			}
		}

		if(matches3 != null && matches3.Length > 0) {
			// Bomb tiles in a run of 3 are queued right away. Other tiles are collected first,
			// skipping duplicates, and queued after every run has been scored; each run of 3
			// scores 3 points at its pivot.
			List<Tile> tilesToDelete = new List<Tile>();
			
			for(int i=0;i<matches3.Length;i++) {
				TilePlaceHolder[] match = matches3[i];
				for(int j=0;j<match.Length;j++) {
					TilePlaceHolder tilePlaceHolder = match[j];
					Tile t = tilePlaceHolder.tile;
					
					if(t != null && !tilesToDelete.Contains(t)) {
						if(t.tileMode != TileMode.Bomb) {
							tilesToDelete.Add(t);
						} else {
							owner.QueueTileForDeletion(t);
						}
					}
				}		
				
				StatsManager.AddToScore(StatType.Match3, 3, 
				                        TilePuzzleController.GetMatchPivot(match));
			}
			//special logic for tile overlaps

			for(int i=0;i<tilesToDelete.Count;i++) {
				owner.QueueTileForDeletion(tilesToDelete[i]);
			}
		}
		
		// All queued tiles are removed before the special tiles are created.
		owner.RemoveTiles();
		
		for(int i=0;i<tileCreations.Count;i++) {
			TileCreateInfo ti = tileCreations[i];
			Tile tile = ti.CreateTile();
			
			Transform tileTranform = tile.transform;
			// Particles fly to the new special tile from each other place holder in the entry's
			// match that still has a tile.
			for(int j=0;j<ti.match.Length;j++) {
				TilePlaceHolder tmpH = ti.match[j];
				if(tmpH == ti.tilePlaceHolder)
					continue;
				//CreateParticles for matched tiles
				if(tmpH.tile != null) {
					FXUtils.Instance.SpawnParticles(tmpH.tile.PrevTileColorBeforeConvertingToLetter, 
					                                tmpH.transform, tileTranform);
				}
			}
			
			FXUtils.Instance.CreateFlareAt(tileTranform, 1.0f);
		}
		
		// Returns the number of matches of any length, not the number of tiles.
		return matches.Length;
	}

	/// <summary>
	/// Compares each match with every other match and records the shared place holder whenever
	/// FindIntersection finds one; a T of two runs of 3 yields one point. Once a pair intersects,
	/// the tiles of both matches go into visited, and any later match that contains a visited tile
	/// is skipped.
	/// </summary>
	protected List<TilePlaceHolder> GetIntersections(TilePlaceHolder[][] matches) {
		List<TilePlaceHolder> intersectionsPoints = new List<TilePlaceHolder>();

		List<TilePlaceHolder> visited = new List<TilePlaceHolder>();
		GridVector intersectionPoint = GridVector.zero;
		for(int i=0;i<matches.Length;i++) {
			TilePlaceHolder[] matchA = matches[i];
			if(ListContainsAnyTileFromMatch(visited, matchA)) {
				continue;
			}


			for(int j=0;j<matches.Length;j++) {

				TilePlaceHolder[] matchB = matches[j];				
				if(ListContainsAnyTileFromMatch(visited, matchB)) {
					continue;
				}

				if(matchA != matchB) {
					if(FindIntersection(matchA, matchB, ref intersectionPoint)) {
						TilePlaceHolder placeHolderIntersect = owner.puzzleGrid.GetTilePlaceHolder(intersectionPoint);
						if(!intersectionsPoints.Contains(placeHolderIntersect)) {
							intersectionsPoints.Add(placeHolderIntersect );
							visited.AddRange(matchA);
							visited.AddRange(matchB);
						}
					}
				}
			}



		}
		return intersectionsPoints;
	}

	private bool ListContainsAnyTileFromMatch(List<TilePlaceHolder> list, TilePlaceHolder[] match) {
		for(int i=0;i<match.Length;i++) {
			if(list.Contains(match[i])) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the first place holder present in both matches, skipping null or empty entries and
	/// letter tiles. It writes that place holder's grid coordinate to intersectionPoint and returns
	/// true; otherwise it returns false and leaves intersectionPoint unchanged.
	/// </summary>
	protected bool FindIntersection(TilePlaceHolder[] matchA, 
	                                TilePlaceHolder[] matchB, 
	                                ref GridVector intersectionPoint) {
		for(int i=0;i<matchA.Length;i++) {
			TilePlaceHolder holderA = matchA[i];
			if(holderA == null || holderA.tile == null) {
				continue;
			}

			for(int j=0;j<matchB.Length;j++) {
				TilePlaceHolder holderB = matchB[j];
				if(holderA == holderB && !holderA.tile.IsLetter) {
					intersectionPoint = holderB.gridCoord;
					return true;
				}
			}
		}
		return false;
	}
}
