/*
 * Turns raw input into one-frame key events. Update must run once per frame before IsKeyTriggered
 * is read, because it rebuilds the set each time.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyControls
{
    private const float AXIS_THRESHOLD = 0.9f;
    private const string AXIS_VERT = "Vertical";
    
    public enum Key
    {
        Up,
        Down,
        Left,
        Right,
        Button1,
    }
    
    private enum Axis
    {
        Vertical,
    }
    
    private readonly List<Key> m_keysTriggered = new List<Key>(System.Enum.GetValues(typeof(Key)).Length);
    private readonly Dictionary<Axis, float> m_axis = new Dictionary<Axis, float>();
    
    public KeyControls()
    {
        m_axis[Axis.Vertical] = 0f;
    }

    public bool IsKeyTriggered(Key _key)
    {
        return m_keysTriggered.Contains(_key);
    }

    public void Update()
    {
        m_keysTriggered.Clear();
        // Up and Down fire only on crossing: an axis moving from 0.5 to -0.95 gives Up once, and
        // holding it at -0.95 gives nothing more.
        if (Input.GetAxis(AXIS_VERT) < -AXIS_THRESHOLD && m_axis[Axis.Vertical] > -AXIS_THRESHOLD)
            m_keysTriggered.Add(Key.Up);
        if (Input.GetAxis(AXIS_VERT) > AXIS_THRESHOLD && m_axis[Axis.Vertical] < AXIS_THRESHOLD)
            m_keysTriggered.Add(Key.Down);

        // Button1 fires on release, and it is added twice if both buttons are released together;
        // Contains is unaffected by this.
        if (Input.GetKeyUp(KeyCode.JoystickButton0))
            m_keysTriggered.Add(Key.Button1);
        if (Input.GetKeyUp(KeyCode.Return))
            m_keysTriggered.Add(Key.Button1);

        m_axis[Axis.Vertical] = Input.GetAxis(AXIS_VERT);
    }
}
