using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScreenFader : MonoBehaviour {
    private Image image;

    public float fadeSpeed = 1.5f;

    private void Awake() {
        /* Retrieve components */
        image = GetComponent<Image>();
    }

    public void FadeOut() {
        // The object must be activated first because a coroutine cannot start on an inactive
        // GameObject.
        gameObject.SetActive(true);
        StartCoroutine(FadeOutInternal());
    }

    public void FadeIn() {
        gameObject.SetActive(true);
        StartCoroutine(FadeInInternal());
    }

    IEnumerator FadeOutInternal() {
        /* Reset the color to transparent */
        image.color = Color.clear;

        /* Iteratively increment the Alpha Channel to fully opaque */
        while (image.color.a < 0.95f) {
            // Each frame closes fadeSpeed * deltaTime of the remaining gap, so alpha only
            // approaches 1, hence the 0.95 cutoff. At 1.5 and 60 fps, that is 2.5% per frame.
            image.color = Color.Lerp(image.color, Color.white, fadeSpeed * Time.deltaTime);
            yield return null;
        } 

        /* Reset the color to pure white */
        image.color = Color.white;
    }

    IEnumerator FadeInInternal() {
        /* Start with fully white color */
        image.color = Color.white;

        /* Iteratively decrease the Alpha Channel to fully transparent */
        while (image.color.a > 0.05f) {
            image.color = Color.Lerp(image.color, Color.clear, fadeSpeed * Time.deltaTime);
            yield return null;
        }

        /* Reset the color to fully transparent */
        image.color = Color.clear;

        /* Disable this GameObject */
        gameObject.SetActive(false);
    }
}
