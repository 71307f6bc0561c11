using UnityEngine;

/// <summary>
/// Blends the material's colour towards targetColor over a duration; StopLerp puts the colour back.
/// </summary>
public class CMaterialLerp : MonoBehaviour
{
	public Material material;
	public Color targetColor = Color.white;

	private Color m_startColor;
	private float m_startTime;
	private float m_duration;
	private bool m_lerping;

	public void StartLerp(float _duration)
	{
		m_startColor = material.color;
		m_startTime = Time.time;
		m_duration = _duration;
		m_lerping = true;
	}

	public void StopLerp()
	{
		material.color = m_startColor;
		m_lerping = false;
	}

	public void Update()
	{
		if (m_lerping)
			material.color = Color.Lerp(m_startColor, targetColor, (Time.time - m_startTime) / m_duration);
	}
}
