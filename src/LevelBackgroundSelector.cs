using System.IO;
using UnityEngine;

/// <summary>
/// Shows one of the level backgrounds; endless mode picks another one for each level and saves the
/// choice with the game.
/// </summary>
public class LevelBackgroundSelector : MonoBehaviour
{
	public GameObject[] backgrounds = new GameObject[0];

	private int _currentIndex;

	public void ChangeBackgroundRandomly()
	{
		if (backgrounds.Length > 1)
		{
			// Any background but the current one.
			Select((_currentIndex + Random.Range(1, backgrounds.Length)) % backgrounds.Length);
		}
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write((byte)_currentIndex);
	}

	public void Deserialize(BinaryReader reader)
	{
		Select(reader.ReadByte());
	}

	private void Select(int index)
	{
		_currentIndex = index;
		for (int i = 0; i < backgrounds.Length; i++)
		{
			backgrounds[i].SetActive(i == index);
		}
	}
}
