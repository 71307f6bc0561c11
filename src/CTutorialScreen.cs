/*
 * Full-screen tutorial overlay. Open stores the picture index, title and text and enables the
 * component, and after the given delay the overlay becomes visible, records its start time and
 * subscribes to touch-end input. While visible, OnGUI draws the background, a centred square
 * picture, the title and text that fades in. A qualifying touch end unsubscribes, disables the
 * component and runs the action set through SetCloseAction.
 */
using UnityEngine;
using System.Collections;

using FIR;

public class CTutorialScreen : MonoBehaviour, ITutorialScreen
{
	const int BOTTOM_AD_BANNER_HEIGHT = 50;

	public GUISkin skin;
	public Texture background;
	public Texture[] textures;
	public int currentTextureIdx = 0;
	public string currentText;
	public string currentTitle;
	public int guiDepth;
	public float textureOffsetY = 0f;
	public float fadeInDuration = 0f;

	public bool visible = false;

	System.Action m_closeAction = null;

	Rect m_rectBg = new Rect();
	Rect m_rectTitle = new Rect();
	Rect m_rectText = new Rect();

	float m_startTime = 0f;

	Color m_textColor;

	void ITutorialScreen.Open(int _texId, string _title, string _text, float _delay)
	{
		CGame.Instance.gui.TutorialOpened();

		currentTextureIdx = _texId;
		currentTitle = _title;
		currentText = _text;
		enabled = true;
		visible = false;

		StartCoroutine(OpenDelayed(_delay));
	}

	IEnumerator OpenDelayed(float _delay)
	{
		yield return new WaitForSeconds(_delay);

		visible = true;
		m_startTime = Time.time;
		CGame.Instance.controls.input.OnTouchEnd += OnTouchEnd;
	}

	public void SetCloseAction(System.Action _action)
	{
		m_closeAction = _action;
	}

	/// <summary>
	/// Being open means enabled, so this is already true during the delay before the overlay
	/// becomes visible.
	/// </summary>
	public bool IsOpen()
	{
		return enabled;
	}

	public void OnGUI()
	{
		if (!visible)
			return;

		GUI.depth = guiDepth;
		GUI.skin = skin;

		// BG
		m_rectBg.Set(0f, 0f, Screen.width, Screen.height);
		GUI.DrawTexture(m_rectBg, background);

		// Content
		float heightVsBanner = Screen.height - 85 - 100;
		Rect rectImg = CGui.RectCenteredOnScreeen(heightVsBanner, heightVsBanner);
		rectImg.y += textureOffsetY;
		// Content - Image
		GUI.DrawTexture(rectImg, textures[currentTextureIdx]);

		// Content - Text
		m_rectTitle.Set(0f, 10f, Screen.width, 30f);
		GUI.Label(m_rectTitle, currentTitle, "tutorial_title");
		
		GUIStyle textStyle = "tutorial_text";
		m_textColor = textStyle.normal.textColor;
		m_textColor.a = 1f;
		// Text alpha ramps from 0 to 1 over fadeInDuration after the overlay appears. A duration
		// of zero fails this test, so alpha stays at 1.
		if (Time.time - m_startTime < fadeInDuration)
			m_textColor.a = (Time.time - m_startTime) / fadeInDuration;
		textStyle.normal.textColor = m_textColor;
		// The text sits directly below the picture, in a band BOTTOM_AD_BANNER_HEIGHT tall.
		m_rectText.Set(0f, rectImg.yMax, Screen.width, BOTTOM_AD_BANNER_HEIGHT);
		GUI.Label(m_rectText, currentText, textStyle);
	}

	private void OnTouchEnd(TouchInformation _ti)
	{
		// The overlay closes only when the time since it became visible exceeds the touch's
		// lifeTime; otherwise it stays subscribed and open.
		if (Time.time - m_startTime > _ti.lifeTime)
		{
			CGame.Instance.controls.input.OnTouchEnd -= OnTouchEnd;
			enabled = false;

			if (m_closeAction != null)
				m_closeAction();
		}
	}
}
