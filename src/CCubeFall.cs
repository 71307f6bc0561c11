/*
 * Moves a transform toward a local target position, with a speed that grows each frame up to a
 * cap, after an optional start delay. When the target is reached or passed, the transform snaps to
 * it and the bounce clip plays. The drop sound plays outside demo mode, the parent cube is
 * notified, and a collected extra is optionally destroyed. StartFall resets the state so the same
 * component can fall again.
 */
using UnityEngine;
public class CCubeFall : MonoBehaviour {
  //--------------------------------------------------------------------------------
  public Transform transformToMove;
  public Vector3 targetPos;
  public float acceleration = 2;
  public float maxSpeed = 20;
  public GameObject destroyOnLand;
  public float delay = 0;
  //--------------------------------------------------------------------------------
  float  m_startTime;
  float  m_speed;
  bool   m_targetReached;
  CCube  m_cubeParent;
  CCubeAnimation m_animation;
  //--------------------------------------------------------------------------------
  public void Start()
  {
    m_startTime = Time.time;
    // Passes the parent stored by any earlier StartFall call, so only the speed and the reached
    // flag are reset here.
    StartFall(m_cubeParent);
    m_animation = gameObject.GetComponentInChildren<CCubeAnimation>();
  }
  //--------------------------------------------------------------------------------
  public void Update()
  {
    if (m_targetReached)
    {
      return;
    }
    // The delay is measured from Start, not from StartFall.
    if ((delay > 0) && ((Time.time - m_startTime) < delay))
    {
      return;
    }
    Vector3  vDiff      = targetPos - transformToMove.localPosition;
    float    preLength  = vDiff.magnitude;
    
    if (preLength > 0.01f)
    {
      // Acceleration is added per frame rather than per second; with acceleration 2 and maxSpeed
      // 20, the cap is reached on the tenth moving frame.
      m_speed += acceleration;
      if (m_speed > maxSpeed)
      {
        m_speed = maxSpeed;
      }
      transformToMove.localPosition += vDiff.normalized * (m_speed * Time.deltaTime);
      
      float postLength = (targetPos - transformToMove.localPosition).magnitude;
      // A distance that grows after a step means the step passed the target, so the fall ends here
      // instead of swinging back and forth around it.
      if (postLength > preLength)
      {
        TargetReached();
      }
    }
    else
    {
      TargetReached();
    }
  }
  //--------------------------------------------------------------------------------
  public void StartFall(CCube _parent)
  {
    m_targetReached = false;
    m_speed         = 0;
    m_cubeParent    = _parent;
  }
  //--------------------------------------------------------------------------------
  void TargetReached()
  {
    // This guard keeps the sound, the parent callback and the destroy from running twice.
    if (!m_targetReached)
    {
      if ((m_animation != null) && !m_animation.IsPlaying)
      {
        m_animation.PlayAnimation(CCubeAnimation.AnimationType.Bounce);
      }
      if (!CGame.Instance.IsDemoMode)
      {
        CGame.Instance.audioSystem.PlayOneShotClip(CAudio.SoundClip.CubeDrop);
      }
      if (m_cubeParent != null)
      {
        m_cubeParent.OnStopFall();
      }
      transformToMove.localPosition = targetPos;
      m_speed                       = 0;
      m_targetReached               = true;

      if (destroyOnLand != null)
      {
        CGame.Instance.CollectedExtra();
        Destroy(destroyOnLand);
      }
    }
  }
  //--------------------------------------------------------------------------------
}
