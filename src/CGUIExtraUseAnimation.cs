/*
 * Draws an extra's texture centred on screen, shrinking it linearly to zero over the duration,
 * then either restarting or disabling itself. The starting size comes from the screen height.
 * StartAnimation picks the texture for the given extra type and player colour and starts the first
 * pass.
 */
using System;
using UnityEngine;

public class CGUIExtraUseAnimation : MonoBehaviour
{
  public bool loop;
  public float duration;
  public float startSize;
  public CGuiExtras extrasGui;
  public Texture currentTexture;

  private float m_startTime;
  private float m_currentSize = 0;

  //--------------------------------------------------------------------------------
  public void Update()
  {
    float diffTime = Time.time - m_startTime;
    if (diffTime <= duration)
    {
      // With duration 1, 0.25 seconds in gives percent 0.75, so the texture is drawn at three
      // quarters of startSize.
      float percent = 1- (diffTime / duration);
      m_currentSize = startSize * percent;
    }
    else
    {
      if (loop)
      {
        StartNow();
      }
      else
      {
        this.enabled = false;
       }
    }
  }
  //--------------------------------------------------------------------------------
  public void OnGUI()
  {

    if (currentTexture != null)
    {
      GUI.DrawTexture(CGui.RectCenteredOnScreeen(m_currentSize, m_currentSize), currentTexture);
    }
  }
  //--------------------------------------------------------------------------------
  public void StartAnimation(FIR.ExtraType.Type _type, bool _greenPlayer)
  {
    currentTexture = extrasGui.GetExtraTexture(_type, false, _greenPlayer);
    this.enabled = true;
    StartNow();
  }
  //--------------------------------------------------------------------------------
  private void StartNow()
  {
    m_startTime = Time.time;
    // startSize is reset to 70% of the screen height on every pass, replacing any value set in the
    // inspector.
    startSize   = Screen.height * 0.7f;
  }
  //--------------------------------------------------------------------------------
}
