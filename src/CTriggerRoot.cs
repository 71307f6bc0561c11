/*
 * On Start, destroys child objects tagged "trigger", spawns columnCount trigger prefabs as
 * children, gives each its index and a rotation, and then asks CGame to place them.
 */
using UnityEngine;

public class CTriggerRoot : MonoBehaviour
{
	public int columnCount = 0;
	public GameObject columnTriggerAsset;
	public GameObject edgeTriggerAsset;

	public void Start()
	{
		// Remove Old
		for (int idx = 0; idx < transform.childCount; ++idx)
		{
			Transform childTrans = transform.GetChild(idx);
			if (childTrans.tag == "trigger")
				Destroy(childTrans.gameObject);
		}

		for (int idx = 0; idx < columnCount; ++idx)
		{
			// Indices 0, 5, 10, 15 and so on use the edge prefab, and all others use the column
			// prefab.
			bool isEdge = (idx % 5) == 0;
			GameObject triggerGo = (GameObject)Instantiate(isEdge ? edgeTriggerAsset : columnTriggerAsset);
			triggerGo.name = "trigger_" + idx;
			
			CTrigger trigger = triggerGo.GetComponent<CTrigger>();
			trigger.rowIndex = idx;
			triggerGo.transform.parent = this.transform;

			// Indices 1–4 and 11–15 turn 90°, 5 turns 270°, 10 turns 180°, and every other index
			// keeps the prefab's rotation.
			if ((idx >= 1 && idx < 5) || (idx > 10 && idx <= 15))
				triggerGo.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			else if (idx == 5 || idx == 10)
				triggerGo.transform.rotation = Quaternion.Euler(0f, idx == 5 ? 270 : 180, 0f);
		}

		CGame.Instance.PlaceTriggers();
	}
}
