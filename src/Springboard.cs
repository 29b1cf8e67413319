using UnityEngine;

// Marks a springboard on a map.
public class Springboard : MonoBehaviour
{
}
