using UnityEngine;

/// <summary>
/// The camera rig: moving its transform onto a barn or unit brings the main camera, its child,
/// along.
/// </summary>
public class CameraBehaviour : SceneSingleton<CameraBehaviour>
{
}
