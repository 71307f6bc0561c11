/*
 * Plays one of a fixed set of named clips on the Animation component of the same object, remembers
 * which clip was started last, and lets callers stop that clip or change its playback speed. The
 * Animation component is looked up lazily on the first play, so IsPlaying and SetSpeed have no
 * effect before then.
 */
using UnityEngine;
public class CCubeAnimation : MonoBehaviour {
  //--------------------------------------------------------------------------------
  private static readonly string[] AnimationNames = {"cubebounce", "cubedance", "cubecombo", "cubeselect" };
  public enum AnimationType { Bounce, Dance, ShowCombo, Select }
  //--------------------------------------------------------------------------------
  Animation m_animation;
  AnimationType m_current;
  public AnimationType Playing
  {
    get { return m_current; }
  }
  public bool IsPlaying
  {
    get { return (m_animation != null) && m_animation.isPlaying; }
  }
  //--------------------------------------------------------------------------------
  public void PlayAnimation(AnimationType _type)
  {
    if (m_animation == null)
    {
      m_animation = gameObject.GetComponent<Animation>();
    }
    if (m_animation != null)
    {
      // Rewinding and sampling before stopping snaps the object back to the first frame, so the
      // new clip does not start from a half-played pose.
      m_animation.Rewind();
      m_animation.Sample();
      m_animation.Stop();
      m_animation.Play(AnimationNames[(int)_type]);
      m_current = _type;
      // Sets every state back to normal speed, because a selection may have sped the states up.
      SetSpeed(1);
    }
    else
    {
      EX.Misc.Log("fail");
    }
  }
  //--------------------------------------------------------------------------------
  public void StopAnimation(AnimationType _type)
  {
    // Stops only when the requested clip is the one last started, so a stop meant for an older
    // clip does not cut off a newer one.
    if ((m_animation != null) && m_animation.isPlaying && (m_current == _type))
    {
      m_animation.Rewind();
      m_animation.Sample();
      m_animation.Stop();
    }
  }
  //--------------------------------------------------------------------------------
  public void SetSpeed(float _v)
  {
    if (m_animation != null)
    {
      foreach(AnimationState state in m_animation)
      {
        state.speed = _v;
      }
    }
  }
  //--------------------------------------------------------------------------------
}
