/*
 * Fades the alpha of a material's tint colour from zero to targetAlpha over fadeDuration seconds,
 * starting delay seconds after the component is enabled. Enabling and destroying the component
 * both reset the alpha to zero, so the material is left transparent outside the fade.
 */
using UnityEngine;

public class CFadeIn : MonoBehaviour {
  //--------------------------------------------------------------------------------
  public  Material  material;
  public string shaderColorName = "_TintColor";
  public float      targetAlpha;
  public float      fadeDuration;  
  public float      delay;
  public Color      color;
  
  private float     m_startTime;
  //--------------------------------------------------------------------------------
  public void OnDestroy()
  {
    ResetMaterial();
  }
  //--------------------------------------------------------------------------------
  public void Update()
  {
    if ((Time.time - m_startTime) >= delay)
    {
      float alpha;
      float currentTime = (Time.time - m_startTime) - delay;
      if (currentTime < fadeDuration)
      {
        // With targetAlpha 0.8 and fadeDuration 2, one second into the fade gives alpha 0.4.
        alpha = (currentTime / fadeDuration) * targetAlpha;
      }
      else
      {
        // Past the duration, the alpha is held at the target.
        alpha = targetAlpha;
      }
      color.a = alpha;
      material.SetColor(shaderColorName, color);
    }
  }
  //--------------------------------------------------------------------------------
  public void OnEnable()
  {
    m_startTime = Time.time;
    ResetMaterial();
  }
  //--------------------------------------------------------------------------------
  void ResetMaterial()
  {
    color.a = 0;
    material.SetColor(shaderColorName, color);
  }
}
