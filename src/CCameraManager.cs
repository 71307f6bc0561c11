/*
 * Orbits the main camera around the world origin about the vertical axis, either from user input
 * or by an automatic turn toward a target yaw, and can shake it in place for a short time. Update
 * runs at most one of the two effects per frame, with rotation taking priority, and each rotation
 * step raises OnCamRotated with the new Euler angles.
 */
using System;
using UnityEngine;
using EX;

public class CCameraManager : MonoBehaviour
{
	private const float SHAKING_DURATION = 0.8f;
	private const float SHAKING_AMPLITUDE = 0.8f;
	
	public delegate void OnCameraRotatedEvent(Vector3 _eulerAngles);

	public GameObject mainCamera;

	public event OnCameraRotatedEvent OnCamRotated;

	public bool SelectZooming { get; set; }

	private bool m_rotating;
	private int m_targetAngle;
	private bool m_isShaking;
	private float m_shakingStartTime;
	private Vector3 m_shakingStartPos;

	public void Update()
	{
		if (this.m_rotating)
		{
			int current = (int) this.mainCamera.transform.eulerAngles.y;
			int diff = current - this.m_targetAngle;
			// Picks the shorter way round: with current 350 and target 10, diff is 340, so dir
			// flips to positive and the camera turns 20 degrees through 0.
			bool dir = current < this.m_targetAngle;
			if (Mathf.Abs(diff) > 180)
			{
				dir = !dir;
			}
			// Turns 100 degrees per second about the world y axis through the origin, never past the
			// target, so a long frame cannot step over the stop band.
			float step = Mathf.Min(Time.deltaTime * 100, Mathf.Abs(diff) > 180 ? 360 - Mathf.Abs(diff) : Mathf.Abs(diff));
			this.mainCamera.transform.RotateAround(Vector3.zero, Vector3.up, (dir ? 1 : -1) * step);

			this.TriggerCamRotatedEvent();

			// The check uses diff from before this frame's step, so the turn ends on the frame
			// after the camera gets within 5 degrees.
			if (Mathf.Abs(diff) < 5)
			{
				this.m_rotating = false;
			}
		} else if (this.m_isShaking)
		{
			float timer = Time.time - this.m_shakingStartTime;
			if (timer < SHAKING_DURATION) 
			{
				// t falls linearly from 1 to 0, so the random offset, up to 0.4 per axis at the
				// start, fades out over 0.8 seconds.
				float t = 1f - timer / SHAKING_DURATION;
				Vector3 r = new Vector3(Misc.staticRand.NextFloat() - 0.5f, Misc.staticRand.NextFloat() - 0.5f, Misc.staticRand.NextFloat() - 0.5f) * (SHAKING_AMPLITUDE * t);
				this.mainCamera.transform.position = this.m_shakingStartPos + r;
			}
			else
			{
				// Restores the exact start position so no leftover offset remains.
				this.m_isShaking = false;
				this.mainCamera.transform.position = this.m_shakingStartPos;
			}
		}
	}
	
	public void UserRotateCamera(float _orbitSpeed)
	{
		if (!this.SelectZooming)
		{
			this.mainCamera.transform.RotateAround(Vector3.zero, Vector3.up, _orbitSpeed * Time.deltaTime * 100);
			this.TriggerCamRotatedEvent();
		}
	}
	
	public void StartRotateTo(float _angle)
	{
		int current = (int)this.mainCamera.transform.eulerAngles.y;
		float diff = current - _angle;
		// Targets within 45 degrees either way (diff below 45 or above 315) are ignored, and any
		// running turn keeps its old target.
		if (Math.Abs(diff) >= 45 && Math.Abs(diff) <= 315)
		{
			this.m_rotating = true;
			this.m_targetAngle = (int)_angle;
		}
	}
	
	public void RotateTo(float _angle)
	{
		StartRotateTo(_angle);
		// Runs the whole turn inside this call, stepping by the current frame's deltaTime on each
		// pass.
		while (this.m_rotating)
		{
			this.Update();
		}
	}
	
	public void StopRotate()
	{
		this.m_rotating = false;
	}
	
	public void TriggerCamRotatedEvent()
	{
		if (this.OnCamRotated != null)
		{
			this.OnCamRotated(this.mainCamera.transform.eulerAngles);
		}
	}
	
	public void StartShaking()
	{
		this.m_isShaking = true;
		this.m_shakingStartTime = Time.time;
		this.m_shakingStartPos = mainCamera.transform.position;
	}
}
