/*
 * Component holding the index that CTriggerRoot assigns to each trigger it spawns.
 */
using UnityEngine;

public class CTrigger : MonoBehaviour
{
	public int rowIndex = 0;
}
