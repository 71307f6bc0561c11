/*
 * Turns touches and a gamepad stick into either picking a trigger or cube object under the finger
 * or orbiting the camera. A touch start raycasts against the trigger layer or the cube layer, as
 * the session allows, and sets the mode: a hit gives Trigger or Cube, a miss gives Rotate. Only
 * the touch stored at start is followed by the update and end handlers. Other touches are ignored
 * until that touch ends or AbortTouch clears it. Rotate mode turns horizontal finger travel into
 * an orbit speed that FixedUpdate damps and applies to the camera.
 */
using System;
using UnityEngine;

public class CGameControls : MonoBehaviour
{
	public enum ControlMode
	{
		Trigger,
		Cube,
		Rotate,
	}
	
	public delegate void OnSelectDelegate( GameObject _current, GameObject _old, ControlMode _mode );
    
    private const int LAYER_TRIGGERS = 9;
    private const int LAYER_CUBES = 8;
    
    public float camOrbitSpeed = 0f;
    public float camSwipeDamping = 0.94f;
    public float camSwipeUpdateFactor = 0.3f;
    public GameInput input;
    
    private readonly KeyControls m_keys = new KeyControls();
    
    private float m_camOrbitTouchDistance = 0f;
    
    private ControlMode m_mode;
    
    private GameObject m_touchCurrentObject = null;
    private TouchInformation m_touchStartInfo = null;
    
    public GameObject mainCamera = null;
    
    public OnSelectDelegate selectEvent = null;
    public OnSelectDelegate selectionHoverUpdate = null;
    
    private bool m_hasGamepad = false;

    public KeyControls Keys
    {
        get
        {
            return m_keys;
        }
    }

    public void Start()
    {
        Input.gyro.enabled = false;
        input.OnTouchEnd += OnTouchEnd;
        input.OnTouchStart += OnTouchStart;
        input.OnTouchUpdate += OnTouchUpdate;
        m_hasGamepad = Input.GetJoystickNames().Length > 0;
    }

    public void Update()
    {
        m_keys.Update();
    }

    public void FixedUpdate()
    {
        // No camera orbit runs while menus are open, so any leftover speed is held until play
        // resumes.
        if (CGame.Instance.InMenus)
            return;
            
        if (m_hasGamepad && Mathf.Abs( Input.GetAxis("Horizontal") ) > 0 )
        {
            // The stick replaces the speed outright rather than adding to it, and the value is
            // negated before it is applied.
            SetCamOrbitSpeed( -Input.GetAxis("Horizontal") );
        }
        // Speed decays geometrically: 0.6 becomes 0.564 after one step at the default 0.94
        // damping, and orbiting stops once the magnitude is 0.01 or less.
        if( Math.Abs( camOrbitSpeed ) > 0.01f )
        {
            camOrbitSpeed *= camSwipeDamping;
            CGame.Instance.cameraManager.UserRotateCamera(camOrbitSpeed);
        }
    }
    
    
    /// <summary>
    /// Clears the hover and drops back to Rotate, so a later end event for the same touch no longer
    /// matches and cannot fire a selection.
    /// </summary>
    public void AbortTouch()
    {
        if( m_touchStartInfo != null )
        {
            ChangeCurrentTrigger( null );
            m_mode = ControlMode.Rotate;
            m_touchStartInfo = null;
        }
    }
    
    private void SetCamOrbitSpeed( float _speed )
    {
        // While the camera is select-zooming, every speed change is dropped, including gamepad
        // input and swipe updates.
        if( !CGame.Instance.cameraManager.SelectZooming )
        {
            camOrbitSpeed = _speed;
            CGame.Instance.cameraManager.StopRotate();
        }
    }
    
    private void OnTouchStart( TouchInformation _ti )
    {
        CGame.Instance.gui.ShowMenuCursor = false;
        // The menu cursor is hidden even when the touch is refused here.
        if (!CGame.Instance.CanUserStartTouch)
            return;
            
        // A second finger that lands while one is tracked changes nothing.
        if( m_touchStartInfo == null )
        {
            m_mode = ControlMode.Rotate;
            if( CGame.Instance.Session.CanChooseTrigger )
            {
                GameObject go = RayTest( _ti, true );
                if( go != null )
                {
                    m_mode = ControlMode.Trigger;
                    ChangeCurrentTrigger( go );
                }
            } 
            else if( CGame.Instance.Session.CanChooseCube )
            {
                GameObject go = RayTest( _ti, false );
                if( go != null )
                {
                    m_mode = ControlMode.Cube;
                    ChangeCurrentTrigger( go );
                }
            }
            
            // The stored reference identifies the tracked touch; the update and end handlers
            // compare by reference against it.
            m_touchStartInfo = _ti;
            m_camOrbitTouchDistance = 0f;
            camOrbitSpeed = 0f;
        }
    }
    
    private GameObject RayTest( TouchInformation _ti, bool _trigger )
    {
        Ray ray = Camera.main.ScreenPointToRay( new Vector3( _ti.m_endPosition.x, _ti.m_endPosition.y ) );
        RaycastHit hit;
        // Masks select a single layer: 1<<9 is 512 for triggers and 1<<8 is 256 for cubes.
        int layerMask = 1<<LAYER_TRIGGERS;
        if( !_trigger )
            layerMask = 1<<LAYER_CUBES;
            
        if( Physics.Raycast( ray, out hit, float.PositiveInfinity, layerMask ) )
        {
            return hit.collider.gameObject;
        }
        return null;
    }
    
    private void ChangeCurrentTrigger( GameObject _trigger )
    {
        // The hover callback fires only on a real change, with the new object, the previous one
        // and the current mode.
        if( m_touchCurrentObject != _trigger )
        {
            GameObject oldObject = m_touchCurrentObject;
            m_touchCurrentObject = _trigger;
            selectionHoverUpdate( _trigger, oldObject, m_mode );
        }
    }
    
    private void OnTouchUpdate( TouchInformation _ti )
    {
        if (CGame.Instance.InMenus)
            return;
            
        if( _ti == m_touchStartInfo )
        {
            bool horiSwipe = _ti.IsHorizontalSwipe;
            // Only a swipe within the touch's first 0.1 of lifeTime can cancel a trigger pick;
            // after that the finger keeps scrubbing across triggers.
            if( _ti.lifeTime > 0.1f )
                horiSwipe = false;
            
            if( horiSwipe && IsMode( ControlMode.Trigger ))
            {
                ChangeCurrentTrigger( null );
                m_mode = ControlMode.Rotate;
            }
            
            // In Trigger mode the hover follows the finger, and it becomes null when the finger
            // leaves every trigger.
            if( IsMode( ControlMode.Trigger ) )
            {
                GameObject go = RayTest( _ti, true );
                ChangeCurrentTrigger( go );
            }
            else if( IsMode( ControlMode.Cube ) )
            {
                
            }
            else if( IsMode( ControlMode.Rotate ) )
            {    
                // Worked example: with travel 20, last 0, speed 0 and factor 0.3, the acceleration
                // is 2 and the new speed is 0.7*0 + 0.3*2 = 0.6.
                float camOrbitAccelerate = ( _ti.m_distanceX - m_camOrbitTouchDistance ) / 10f;
                SetCamOrbitSpeed( (1f-camSwipeUpdateFactor) * camOrbitSpeed + camOrbitAccelerate * camSwipeUpdateFactor );
                // Storing the travel makes the next update use only the movement since this one.
                m_camOrbitTouchDistance = _ti.m_distanceX;
            }
        }
    }
    
    private void OnTouchEnd( TouchInformation _ti )
    {
        if( _ti == m_touchStartInfo )
        {            
            if( IsMode( ControlMode.Trigger ) )
            {
                // The selection fires only if the finger is released over a trigger, tested again
                // at the end position rather than at the start position.
                GameObject go = RayTest( _ti, true );
                if( go != null && IsMode( ControlMode.Trigger ) )
                {
                    selectEvent( go, null, m_mode );
                }
            }
            
            // Every end of the tracked touch clears the hover and resets to Rotate, whether or not
            // anything was selected.
            ChangeCurrentTrigger( null );
            m_touchStartInfo = null;
            m_mode = ControlMode.Rotate;
        }
    }
    
    private bool IsMode( ControlMode _mode )
    {
        return m_mode == _mode;
    }
}
