/*
 * Shows one randomly chosen decoration from parts, mirrored half the time and scaled by 1.2–1.5.
 * Recent choices sit in a static three-slot ring shared by every PathPart, so path pieces avoid
 * repeats when there are more than three parts.
 */
using UnityEngine;

public class PathPart : MonoBehaviour
{    
    public GameObject[] parts;

    static int[] lastRandomIndices = new int[3];    
    static int lastRandomIndicesIndex;

    public void Initialize()
    {
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].SetActive(false);
        }

        int randomIndex; 
        // Don't keep using the same one over and over
        // Try again
        do 
        {
            randomIndex = Random.Range(0, parts.Length);
        } while(parts.Length > lastRandomIndices.Length && IsInRandomIndices(randomIndex));
        // Writes advance through the ring and wrap around, overwriting the oldest of the three
        // entries.
        lastRandomIndices[lastRandomIndicesIndex++] = randomIndex;
        lastRandomIndicesIndex %= lastRandomIndices.Length;

		GameObject part = parts[randomIndex];
        part.SetActive(true);
        if (Random.value < 0.5f)
        {
            part.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            part.transform.localScale = Vector3.one;
        }
        // Scaling after the flip keeps the mirror, e.g. (-1,1,1) × 1.3 → (-1.3,1.3,1.3).
        part.transform.localScale *= Random.Range(1.2f, 1.5f);   
    }

    bool IsInRandomIndices(int randomIndex)
    {
        for (int i = 0; i < lastRandomIndices.Length; i++)
        {
            if (lastRandomIndices[i] == randomIndex)
            {
                return true;
            }
        }
        return false;
    }
}
