/*
 * Drives automatic play: while active, it triggers a drop at a random column every dropInterval
 * seconds, retrying random columns until TriggerRow reports success.
 */
using UnityEngine;
using System;
public class CDemoMode : MonoBehaviour
{
  //--------------------------------------------------------------------------------
  public bool isActive;
  public float dropInterval = 0.9f;
  
  private float m_lastDropTime;
  readonly System.Random m_rand = new System.Random();
  //--------------------------------------------------------------------------------
  public void Update()
  {
    if (isActive && ((Time.time - m_lastDropTime) > dropInterval))
    {
      // Next never returns a negative value, so the modulo keeps the column in 0..fieldWidth-1.
      while (!CGame.Instance.TriggerRow(m_rand.Next() % CGame.Instance.fieldWidth))
      {}
      m_lastDropTime = Time.time;
    }
  }
  //--------------------------------------------------------------------------------
}
