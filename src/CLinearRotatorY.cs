using UnityEngine;

/// <summary>
/// Turns its transform about the world y axis through the origin (like the camera) towards a y
/// angle at a steady speed, the shorter way round.
/// </summary>
public class CLinearRotatorY : MonoBehaviour
{
	public float speed = 100f; // degrees per second

	private float m_targetAngle;
	private bool m_rotating;

	public void StartRotate(int _angle)
	{
		m_targetAngle = _angle;
		m_rotating = true;
	}

	public void Update()
	{
		if (!m_rotating)
			return;

		// The difference in -180..180, e.g. from 350 to 10 it is +20.
		float diff = (m_targetAngle - transform.eulerAngles.y + 540f) % 360f - 180f;
		float step = speed * Time.deltaTime;
		if (Mathf.Abs(diff) <= step)
		{
			step = Mathf.Abs(diff);
			m_rotating = false;
		}
		transform.RotateAround(Vector3.zero, Vector3.up, diff < 0 ? -step : step);
	}
}
