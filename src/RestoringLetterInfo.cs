/*
 * Holds a tile together with its letter index and character.
 */
using UnityEngine;

public class RestoringLetterInfo
{
	public int letterIndex = 0;
	public Tile tile = null;
	public char character;

	public RestoringLetterInfo(){}
}
