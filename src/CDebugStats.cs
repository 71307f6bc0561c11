/*
 * Collects the frame rate and the generation-0 garbage collection rate over fixed intervals and
 * draws both as an on-screen overlay. Update counts frames and, once updateInterval seconds have
 * passed, turns the frame count into frames per second and the collection delta into collections
 * per second. Both values go into short rolling histories, whose averages feed the properties and
 * labels. The overlay is visible by default only in debug builds, and debugSleep lets a tester
 * slow every frame on purpose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EX;
using UnityEngine;

public class CDebugStats : MonoBehaviour
{
  //--------------------------------------------------------------------------------
  private const int HISTORY_LENGTH = 8;
  public bool isVisible;
  public float updateInterval = 5.0f;
  public int debugSleep;
  //--------------------------------------------------------------------------------
  private readonly Queue<float> m_historyFps = new Queue<float>(HISTORY_LENGTH + 1);
  private readonly Queue<float> m_historyGcCycles = new Queue<float>(HISTORY_LENGTH + 1);
  
  private int m_frames;
  private float m_lastUpdate;
  private string m_fpsText;
  private string m_fpsAverageText;
  private string m_gcAverageText;
  private float m_averageFps;
  private float m_lastAverageGcCylces;
  private float m_currentAverageGcCylces;
  private int m_lastGcCylces;
  private int m_startGcCycles;
  //--------------------------------------------------------------------------------
  public float AverageFps
  {
    get { return m_averageFps; }
  }
  //--------------------------------------------------------------------------------
  public int GcCollectionsCount
  {
    // Counts collections since Start, using the count read at the last interval rather than the
    // live count.
    get { return m_lastGcCylces - m_startGcCycles; }
  }
  //--------------------------------------------------------------------------------
  public float AveragGcCycles
  {
    get { return m_currentAverageGcCylces; }
  }
  //--------------------------------------------------------------------------------
  public void ResetAverages()
  {
    // Only the histories are cleared; the last averages stay until the next interval replaces
    // them.
    m_historyFps.Clear();
    m_historyGcCycles.Clear();
  }
  //--------------------------------------------------------------------------------
  public void Start()
  {
    m_lastUpdate = Time.time;
    m_startGcCycles = m_lastGcCylces = GC.CollectionCount(0);
    isVisible = Debug.isDebugBuild;
  }
  //--------------------------------------------------------------------------------
  public void Update()
  {
    ++m_frames;
    if (debugSleep > 0)
    {
      Thread.Sleep(debugSleep);
    }
    if (Time.time - m_lastUpdate >= updateInterval)
    {
      // With the default 5-second interval, 250 counted frames gives 50.00.
      float  fps = m_frames / updateInterval;
      m_fpsText = string.Format("{0:F2}", fps);
      m_lastUpdate = Time.time;
      m_frames = 0;
      int gcCycles = GC.CollectionCount(0);
      // Collections per second over the interval; 3 collections in 5 seconds gives 0.6.
      m_lastAverageGcCylces = (gcCycles - m_lastGcCylces) / updateInterval;
      m_lastGcCylces = gcCycles;
      m_gcAverageText = AddEntry(m_historyGcCycles, m_lastAverageGcCylces, out m_currentAverageGcCylces);
      m_fpsAverageText = AddEntry(m_historyFps, fps, out m_averageFps);
    }
  }
  //--------------------------------------------------------------------------------
  private string AddEntry(Queue<float> _list, float _value, out float _avg)
  {
    _list.Enqueue(_value);
    // When a ninth value arrives the oldest one is dropped, so the average covers the newest
    // eight.
    if (_list.Count > HISTORY_LENGTH)
    {
      _list.Dequeue();
    }
    float  sum = 0;
    foreach (float element in _list)
    {
      sum += element;
    }
    // The count is at least one here because a value was just added.
    _avg = sum / _list.Count;
    return string.Format("{0:F2}", _avg);
  }
  //--------------------------------------------------------------------------------
  public void OnGUI()
  {
    if (isVisible)
    {
      int  y = Screen.height / 2;
      GUI.Label(new Rect(10, y, 300, 20), "fps (cur): " + m_fpsText);
      GUI.Label(new Rect(10, y + 20, 300, 20), "fps (avg): " + m_fpsAverageText);
      GUI.Label(new Rect(10, y + 40, 300, 20), string.Format("heap (size): {0} k", Misc.GetHeapSize() / 1024));
      GUI.Label(new Rect(10, y + 60, 300, 20), string.Format("heap (used): {0} k", Misc.GetHeapUsed() / 1024));
      GUI.Label(new Rect(10, y + 80, 300, 20), string.Format("gcc/s: {0}", m_lastAverageGcCylces));
      GUI.Label(new Rect(10, y + 100, 300, 20), string.Format("gcc (avg): {0}", m_gcAverageText));
      // Draws one row per GC generation, placed below the six fixed rows.
      for (int gen = 0; gen < GC.MaxGeneration + 1; ++gen)
      {
        GUI.Label(new Rect(10, y + 20 * (6 + gen), 300, 20), string.Format("gc collections [{0}]: {1}", gen, GC.CollectionCount(gen)));
      }
    }
  }
  //--------------------------------------------------------------------------------
}
