/*
 * Plays game sound effects in two ways: fire-and-forget clips through AudioSource.PlayClipAtPoint,
 * and a fixed set of stoppable sounds, each bound to its own AudioSource on this object. Start
 * builds both tables from the inspector clips, and enum values index straight into them, so Start
 * must have run before any play, stop or query call.
 */
using UnityEngine;
using System.Collections.Generic;

public class CAudio : MonoBehaviour
{
	/// <summary>
	/// Values index m_sounds, so their order must match the array built in Start.
	/// </summary>
	public enum SoundClip
	{
		GameOverWin,
		ExtraCollect,
		Explosion,
		Repaint,
		CubeDrop,
	}

	/// <summary>
	/// Values index m_soundSources and m_soundsSourcesClips, so keep their order in step with
	/// Start.
	/// </summary>
	public enum SoundSources
	{
		Countdown,
		CubeSelect,
	}
	
	public AudioClip sndGameOver;
	public AudioClip sndExtraCollect;
	public AudioClip sndExplosion;
	public AudioClip sndRepaint;
	public AudioClip sndCountdown;
	public AudioClip sndDrop;
	public AudioClip sndCubeSelect;
	public CGameMusic music;
	
	private AudioClip[] m_sounds;
	private AudioClip[] m_soundsSourcesClips;
	private List<AudioSource> m_soundSources;
	
	public void Start()
	{
		this.m_sounds = new AudioClip[] {
			this.sndGameOver,
			this.sndExtraCollect,
			this.sndExplosion,
			this.sndRepaint,
			this.sndDrop
		};

		this.m_soundsSourcesClips = new AudioClip[] {
			this.sndCountdown,
			this.sndCubeSelect
		};

		// One AudioSource per clip lets each of these sounds be stopped or polled on its own.
		this.m_soundSources = new List<AudioSource>(this.m_soundsSourcesClips.Length);
		for (int i = 0; i < this.m_soundsSourcesClips.Length; ++i)
		{
			this.m_soundSources.Add(this.gameObject.AddComponent<AudioSource>());
			this.m_soundSources[i].clip = this.m_soundsSourcesClips[i];
		}
	}
	
	/// <summary>
	/// _delay goes to AudioSource.Play(ulong), which counts in samples, not seconds; the loop flag
	/// is set anew on every call.
	/// </summary>
	public void PlaySource(SoundSources _src, ulong _delay = 0, bool _loop = false)
	{
		this.m_soundSources[(int) _src].loop = _loop;
		this.m_soundSources[(int) _src].Play(_delay);
	}
	
	public bool IsPlayingSource(SoundSources _src)
	{
		return this.m_soundSources[(int) _src].isPlaying;
	}
	
	public void StopSource(SoundSources _src)
	{
		this.m_soundSources[(int) _src].Stop();
	}
	
	public void PlayCountdown()
	{
		PlaySource(SoundSources.Countdown);
	}
	
	public bool IsPlayingCountdown()
	{
		return IsPlayingSource(SoundSources.Countdown);
	}
	
	public void StopCountdown()
	{
		StopSource(SoundSources.Countdown);
	}
	
	public void PlayOneShotClip(SoundClip _snd)
	{
		// Spawns a temporary source at the world origin, so such a clip cannot be stopped or
		// queried afterwards.
		AudioSource.PlayClipAtPoint(this.m_sounds[(int) _snd], Vector3.zero);
	}
}
