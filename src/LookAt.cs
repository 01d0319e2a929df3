/*
 * Each LateUpdate, turns this object toward the target using the configured world up, then applies
 * an extra local Euler rotation. It does nothing while no target is set.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{

	[SerializeField]
	private Transform m_Target;
	[SerializeField]
	private Vector3 m_Rotate;

	[SerializeField]
	private Vector3 m_WorldUp = Vector3.up;

	public Transform Target
	{
		get { return m_Target; }
		set { m_Target = value; }
	}

	// Update is called once per frame
	private void LateUpdate()
	{
		if (m_Target != null)
		{
			transform.LookAt(m_Target, m_WorldUp);

			if (m_Rotate != Vector3.zero)
			{
				transform.localRotation *= Quaternion.Euler(m_Rotate);
			}
		}
	}
}
