/*
 * Holds Inspector-assigned scene references: three player spawn points, two enemy spawn lists, two
 * single spawn points, two springboards and a guide arrow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialBattleHelper : MonoBehaviour
{
	[SerializeField]
	public SpawnPoint playerSpawnPoint0;

	public SpawnPoint playerSpawnPoint1;

	public SpawnPoint playerSpawnPoint2;

	public List<SpawnPoint> enemySpawnPointWave1;

	public List<SpawnPoint> enemySpawnPointWave2;

	public SpawnPoint medicalSpawnPoint;

	public SpawnPoint robotSpawnPoint;

	public Springboard springboardHide;

	public Springboard springboardOrigin;

	public Transform arrowGuide;

	/// <summary>
	/// The Inspector limits this value to 0–7; the default is 7.
	/// </summary>
	[Range(0f, 7f)]
	public int randomBoxType = 7;
}
