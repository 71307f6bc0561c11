/*
 * Runs a timed selection effect on a cube. StartSelect enables the component, plays the select
 * clip and sound, and starts the material lerps. Update then speeds up the clip linearly and moves
 * the main camera toward the cube and downward each frame. Once the duration has passed, the
 * callback receives the cube and StopSelect undoes the effect, restoring the camera position and
 * stopping the sound, the clip and the lerps. The camera manager's SelectZooming flag stays true
 * for the whole selection.
 */
using UnityEngine;
public class CCubeSelect : MonoBehaviour {
  //--------------------------------------------------------------------------------
  public delegate void OnSelect(GameObject _cube, bool _skipAnimation);
  private OnSelect m_callback;
  public float duration = 1.0f;
  //--------------------------------------------------------------------------------
  public  float targetAnimationSpeed = 10.0f;
  public  float camZoomSpeed = 1.0f;
  public  float camDownSpeed = 0.5f;

  float            m_selectStart;
  CCubeAnimation   m_animation;
  private Vector3  m_camOriginalPos;
  private Vector3  m_camMoveDir;
  //--------------------------------------------------------------------------------
  public void StartSelect(OnSelect _callback) {
    CGame.Instance.cameraManager.SelectZooming = true;
    CGame.Instance.audioSystem.PlaySource(CAudio.SoundSources.CubeSelect, 0, false);
    m_callback = _callback;
    base.enabled = true;
    m_selectStart         = Time.time;
    m_animation           = gameObject.GetComponentInChildren<CCubeAnimation>();
		if(m_animation != null) {
			m_animation.PlayAnimation(CCubeAnimation.AnimationType.Select);
		}

    m_camOriginalPos      = Camera.main.transform.position;
    // The direction is captured once, so the camera keeps moving along the starting line even if
    // the cube moves.
    m_camMoveDir          =  gameObject.transform.position - Camera.main.transform.position;
    m_camMoveDir.Normalize();
    foreach(CMaterialLerp lerp in gameObject.GetComponentsInChildren<CMaterialLerp>())
    {
      lerp.StartLerp(duration);
    }
  }
  //--------------------------------------------------------------------------------
  public void StopSelect() {
    CGame.Instance.audioSystem.StopSource(CAudio.SoundSources.CubeSelect);
		if(m_animation != null) {
		  m_animation.StopAnimation(CCubeAnimation.AnimationType.Select);
		}
    m_callback    = null;
    base.enabled  = false;
    Camera.main.transform.position = m_camOriginalPos;
    foreach(CMaterialLerp lerp in gameObject.GetComponentsInChildren<CMaterialLerp>())
    {
      lerp.StopLerp();
    }
    CGame.Instance.cameraManager.SelectZooming = false;
  }
  //--------------------------------------------------------------------------------
  public void Update()
  {
    float  elapsed      = Time.time - m_selectStart;
    // The speed grows linearly from 0 to targetAnimationSpeed over the duration; with duration 1
    // and target 10, half a second in gives speed 5.
    float  speed        = elapsed / duration * targetAnimationSpeed;
    
    // Checks that the clip is still Select, so the speed change does not carry into another clip
    // started meanwhile.
    if (m_animation != null && m_animation.Playing == CCubeAnimation.AnimationType.Select)
    {
      m_animation.SetSpeed(speed);
    }
    
    Camera.main.transform.position += m_camMoveDir * Time.deltaTime * camZoomSpeed;
    Camera.main.transform.position += Vector3.down * Time.deltaTime * camDownSpeed;
    

    if ((elapsed > duration))
    {
      // The callback runs before StopSelect clears it, while the camera is still at its zoomed
      // position.
      m_callback.Invoke(gameObject, false);
      StopSelect();
    }
  }
  //--------------------------------------------------------------------------------
}
