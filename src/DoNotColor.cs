using UnityEngine;

// Marker to prevent some sprites from being included in the recoloring system
public class DoNotColor : MonoBehaviour
{
}
