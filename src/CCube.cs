/*
 * Represents one board cube: it records its grid cell, drives its drop into the field through an
 * attached fall component with a trail, swaps its visible model between prefabs and plays
 * explosion and landing effects.
 */
using UnityEngine;

public class CCube : MonoBehaviour
{
	public int x;
	
	public int y;
	
	public GameObject model;
	
	public CCubeTrail trail;
	
	public ParticleSystem particlesExplosion;
	
	public ParticleSystem particlesLanding;
	
	public void StartFallToField(int _x, int _y, Vector3 _targetPos, GameObject _destroyOnLand, bool _skipAnimation = false)
	{
		this.x = _x;
		this.y = _y;
		
		CCubeFall cubeFall = this.gameObject.GetComponent<CCubeFall>();
		// Without a CCubeFall component only x and y are updated.
		if (cubeFall != null)
		{
			if (_skipAnimation)
			{
				// Skipping snaps the cube to its target at once and destroys _destroyOnLand
				// immediately instead of on landing.
				cubeFall.transformToMove.localPosition = _targetPos;
				cubeFall.enabled = false;
				Destroy(_destroyOnLand);
			}
			else
			{
				cubeFall.enabled = true;
				cubeFall.destroyOnLand = _destroyOnLand;
				cubeFall.targetPos = _targetPos;
				cubeFall.StartFall(this);
				this.trail.StartTrail();
			}
		}
	}
	
	public void OnStopFall()
	{
		this.particlesLanding.Play();
		this.trail.StopTrail();
	}
	
	public void SetAsset(GameObject _asset)
	{
		// Clears the model child before adding the new instance, so the model ends up holding only
		// the new asset.
		Transform modelElem = this.gameObject.transform.FindChild("model");
		foreach (Transform child in modelElem)
		{
			Destroy(child.gameObject);
		}
		GameObject em = Instantiate(_asset) as GameObject;
		em.transform.parent = modelElem;
		em.transform.localPosition = new Vector3(0, 0);
		em.transform.localScale = new Vector3(1, 1, 1);
		em.transform.localRotation = Quaternion.identity;

		// Stores the prefab, not the instance, so SwapAsset can compare it with the entries of its
		// array.
		this.m_currentAsset = _asset;
	}
	
	public void SwapAsset(GameObject[] _assets)
	{
		// Picks the first prefab that differs from the current one; if every entry matches, or the
		// array is empty, the model stays unchanged.
		foreach (GameObject asset in _assets)
		{
			if (asset != this.m_currentAsset)
			{
				this.SetAsset(asset);
				break;
			}
		}
	}

	public void Explode(bool _skipAnimation)
	{
		this.model.SetActive(false);
		if (!_skipAnimation)
		{
			this.particlesExplosion.Play();
		}
		// The one-second delay leaves time for the explosion particles to play.
		Destroy(this.gameObject, 1.0f);
	}

	private GameObject m_currentAsset;
}
