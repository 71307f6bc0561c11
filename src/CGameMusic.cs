/*
 * Plays one of the music clips and switches between them with a linear fade-out followed by a
 * linear fade-in, driven each frame by Update. SwitchTo records the target clip; the first call
 * fades in at once, and later calls start a fade-out. When that fade-out finishes, Update starts
 * the fade-in. Muting stops playback, but the fade states still advance.
 */
using UnityEngine;

public class CGameMusic : MonoBehaviour
{
    public enum Clip
    {
        Menu,
        InGame
    }
    
    private enum State
    {
        None,
        Normal,
        FadeIn,
        FadeOut,
    };

    public AudioSource audioSource;
    public AudioClip[] music;
    public float durationFadein = 2f;
    public float durationFadeout = 0.5f;
    /// <summary>
    /// Fraction of the current clip already played, from 0 to 1.
    /// </summary>
    public float playPosition = 0f;
    
    /// <summary>
    /// None lasts only until the first SwitchTo; after that the state cycles between fades and
    /// Normal.
    /// </summary>
    private State m_state;
    private float m_stateStart;
    
    private int m_fadeInClip = 0;
    private bool m_muted = false;

    public bool Muted
    {
        get
        {
            return m_muted;
        }
    }

    public void Start()
    {
        m_state = State.None;
    }

    public void Update()
    {
        if( audioSource.clip != null )
        {
            playPosition = audioSource.time / audioSource.clip.length;
        }
        if( m_state == State.FadeIn )
        {
            float timeDelta = Time.time - m_stateStart;
            if( timeDelta <= durationFadein )
            {
                // The volume rises linearly: with durationFadein 2, one second in gives 0.5.
                audioSource.volume = timeDelta / durationFadein;
            }
            else
            {
                m_state = State.Normal;
                audioSource.volume = 1f;
            }
        }
        else if( m_state == State.FadeOut )
        {
            float timeDelta = Time.time - m_stateStart;
            if( timeDelta <= durationFadeout )
            {
                audioSource.volume = 1f - timeDelta / durationFadeout;
            }
            else
            {
                // A completed fade-out loads and fades in the clip that SwitchTo stored.
                StartFadeIn();
            }
        }
    }

    public void SwitchTo(Clip _clip)
    {
        m_fadeInClip = (int)_clip;
        if( m_state == State.None )
        {
            StartFadeIn();
        }
        else
        {
            // Example: at volume 0.6 with durationFadeout 0.5, the start is backdated 0.2, so
            // Update first computes 1-0.2/0.5 = 0.6.
            m_state = State.FadeOut;
            // Starts the fade-out from the current volume, which a fade-in may not have raised yet.
            m_stateStart = Time.time - (1f - audioSource.volume) * durationFadeout;
        }
    }
    
    private void StartFadeIn()
    {
        m_stateStart = Time.time;
        m_state = State.FadeIn;
        audioSource.Stop();
        audioSource.clip = music[m_fadeInClip];
        audioSource.volume = 0f;
        // While muted, the new clip is loaded but not played, so unmuting later plays it from the
        // beginning.
        if( m_muted )
            return;
        audioSource.Play();
    }

    public void Mute(bool _value)
    {
        if( _value == m_muted )
            return;
        
        if( _value )
            audioSource.Stop();
        else
            audioSource.Play();
            
        m_muted = _value;
    }
}
