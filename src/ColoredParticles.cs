using UnityEngine;

public class ColoredParticles : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Sets the start colour of this object's particle system for particles emitted afterwards.
    /// </summary>
    void SetColor(Color color) {
        particleSystem.startColor = color;
    }
}
