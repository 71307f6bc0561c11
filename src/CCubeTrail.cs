/*
 * Stretches a trail object vertically in proportion to how far its height has changed since
 * StartTrail, and turns it each frame to a fixed angle from the camera's heading. StopTrail
 * collapses the trail and hides it.
 */
using UnityEngine;
public class CCubeTrail : MonoBehaviour {
  //--------------------------------------------------------------------------------
  public Vector3 scaling;
  public float   factor;
  public float   scaleZ;

  float          m_startHeight;
  //--------------------------------------------------------------------------------
  public void StartTrail() {
    scaling = new Vector3(1.0f, 0, scaleZ);
    m_startHeight = transform.position.y;
    transform.position = transform.position;
    transform.localScale = scaling;
  }
  //--------------------------------------------------------------------------------
  public void StopTrail() {
    scaling = new Vector3(1.0f, 0, scaleZ);
    transform.localScale = scaling;
    transform.gameObject.SetActive(false);
  }
  //--------------------------------------------------------------------------------
  public void Update()
  {
    // With factor 0.5, a drop of 4 units from the start height gives a y scale of 2; Abs makes
    // rising and falling stretch the trail alike.
    scaling.y = Mathf.Abs(transform.position.y - m_startHeight) * factor;
    
    transform.localScale = scaling;
    // The yaw follows the main camera plus 90 degrees, so the trail keeps the same orientation
    // relative to the view.
    transform.rotation = Quaternion.Euler(0, Camera.main.transform.eulerAngles.y + 90, 0);
  }
  //--------------------------------------------------------------------------------
}
