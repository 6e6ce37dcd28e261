/*
 * Component exposing only an editable file name.
 */
using UnityEngine;

public class GameFlowMigrater : MonoBehaviour
{
	public string filename = "GameFlow.prefab";
}
