using UnityEngine;

// Marks where a character may spawn on a map.
public class SpawnPoint : MonoBehaviour
{
}
