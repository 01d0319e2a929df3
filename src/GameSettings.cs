/*
 * Scene-wide settings: a sunshaft toggle and a music volume value.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSettings : SceneSingleton<GameSettings>
{
	public bool Sunshafts;
	public float MusicVolume;

	
}
