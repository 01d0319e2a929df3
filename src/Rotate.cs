/*
 * Spins the object each LateUpdate around m_Axis at m_SpeedAngle degrees per second, in self or
 * world space, using unscaled time when m_IgnoreTimeScale is set.
 */
using UnityEngine;

internal class Rotate : MonoBehaviour
{
    [SerializeField] private Vector3 m_Axis = Vector3.forward;
    [SerializeField] private float m_SpeedAngle = 5f;
    [SerializeField] private Space m_Space = Space.Self;
    [SerializeField] private bool m_IgnoreTimeScale = true;

    private void LateUpdate()
    {
        var deltaTime = m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        var rotation = m_SpeedAngle * deltaTime;
        transform.Rotate(m_Axis, rotation, m_Space);
    }

}
