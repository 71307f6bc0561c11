/*
 * Animates a score text. StartAnimation resets colour, size and pose and enables the text, and
 * Update then drives the effect each frame. The font grows from 1 up to maxFontSize over
 * durationScaling. In the last durationFadeout seconds of durationShow, the text fades out while
 * this object moves and scales toward targetTransform. Start must run before StartAnimation so
 * that the origin pose is captured.
 */
using UnityEngine;
using EX;

public class CRoundScoreAnimation : MonoBehaviour
{
	public GUIText targetText;
	public Transform targetTransform;
	public float durationFadeout;
	public float durationScaling;
	public float durationShow;
	public int maxFontSize;
	public bool loop;

	struct TransformState
	{
		public Vector3 pos;
		public Vector3 scale;
	}

	TransformState m_tranformOrigin;

	float m_startTime;
	Color m_currentColor;

	public void Start()
	{
		m_tranformOrigin = new TransformState() {pos = transform.position, scale = transform.localScale };
	}

	public void Update()
	{
		// Nothing runs until StartAnimation enables the text, and Update stops again once the text
		// hides.
		if (targetText.enabled)
		{
			var elapsed = Time.time - m_startTime;
			// scaling
			if (elapsed <= durationScaling)
			{
				// The font size grows linearly; for example, halfway through durationScaling with
				// maxFontSize 40 gives size 20.
				float fontSize = (elapsed / durationScaling) * maxFontSize;
				targetText.fontSize = (int)fontSize;
			}

			// For example, with durationShow 3 and durationFadeout 1, fading starts at 2 s and
			// time runs from 0 to 1 over the last second, so alpha goes from 1 to 0.
			float fadeoutTime = durationShow - durationFadeout;
			if (elapsed >= fadeoutTime)
			{
				float time = (elapsed - fadeoutTime) / durationFadeout;
				m_currentColor.a = 1f - time;
				targetText.material.color = m_currentColor;
				transform.position = Vector3.Lerp(m_tranformOrigin.pos, targetTransform.position, time);
				transform.localScale = Vector3.Lerp(m_tranformOrigin.scale, targetTransform.localScale, time);
			}

			if (elapsed > durationShow)
				targetText.enabled = false;
			// With loop set, the animation restarts at once with the same string after the text
			// hides.
			if (!targetText.enabled && loop)
				StartAnimation(targetText.text);
		}
	}

	public void StartAnimation(string _txt)
	{
		m_currentColor = targetText.material.color;
		m_currentColor.a = 1f;
		targetText.material.color = m_currentColor;

		targetText.text = _txt;
		targetText.enabled = true;
		targetText.fontSize = 1;

		m_startTime = Time.time;
		transform.position = m_tranformOrigin.pos;
		transform.localScale = m_tranformOrigin.scale;
	}
}
