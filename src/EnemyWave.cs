/*
 * Asset data: a list of waves, each with a WaitRound value and per-model enemy counts.
 */
using UnityEngine;

public class EnemyWave : ScriptableObject {
	[System.Serializable] public struct Enemy {
		public int Count;
		public Unit Model;
	}
	[System.Serializable] public struct Wave {
		public int WaitRound;
		public Enemy[] Enemys;
	}
	public Wave[] Waves;
}
