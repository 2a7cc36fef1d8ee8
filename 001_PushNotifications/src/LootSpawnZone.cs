/*
 * Shows the zone in the editor as a white wire sphere, radius 10.
 */
using UnityEngine;

public class LootSpawnZone : MonoBehaviour {
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, 10f);
	}
}
