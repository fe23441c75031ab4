using UnityEngine;

public class Starfield : MonoBehaviour {
	public GameObject starPrefab;
	public Sprite[] starSprites;
	public int starCount = 100;
	public float starScale = 1f;
	public Color starColor = Color.white;
	public string sortingLayerName;
	public int orderInLayer;

	[Tooltip("Depth of the starfield in z (starting from the starfield's z-coord)")]
	public float depth;

	private Vector2 starfieldExtents;

	void Start() {
		Camera camera = Camera.main;
		Vector3 originalCameraPos = camera.transform.position;
		// The view is measured with the camera at cameraZMin and the position is then restored, so
		// the field size doesn't depend on the camera's z at startup.
		camera.transform.position = new Vector3(originalCameraPos.x, originalCameraPos.y, Global.Instance.cameraZMin);

		// Layer to check the world-ish extents (in world space) for this layer
		// Setting to the far end of the starfield
		float extentsCheckZ = transform.position.z + depth - camera.transform.position.z;

		// Any calculations that use this rect essentially assume a constant
		//  speed over the entirety of the starfield (which is not important
		//  for once the starfield is far away)
		Vector3 p1 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, extentsCheckZ));
		Vector3 p2 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, extentsCheckZ));
		Vector3 p3 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, extentsCheckZ));
		var width = (p2 - p1).magnitude;
		var height = (p3 - p2).magnitude;

		camera.transform.position = originalCameraPos;

		// Get the largest star size
		float largestStarSize = 0;
		foreach (var sprite in starSprites) {
			if (sprite.bounds.size.x > largestStarSize) {
				largestStarSize = sprite.bounds.size.x;
			}
			if (sprite.bounds.size.y > largestStarSize) {
				largestStarSize = sprite.bounds.size.y;
			}
		}

		// height of the starfield is a world value
		width += largestStarSize * 2f;
		height += largestStarSize * 2f;
		starfieldExtents = new Vector2(width, height);
		
		for (int i = 0; i < starCount; i++) {
			// Randomly distribute stars within starfield extents
			var spawnX = Random.Range(0f, starfieldExtents.x);
			var spawnY = Random.Range(0f, starfieldExtents.y);
			var spawnZ = transform.position.z + Random.Range(0f, depth);
			var spawnPos = new Vector3(spawnX, spawnY, spawnZ);
			// The int overload gives whole degrees from 0 to 359.
			var rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
			var star = Instantiate(starPrefab, spawnPos, rotation) as GameObject;
			star.transform.parent = transform;
			star.transform.localScale = new Vector3(starScale, starScale,1);
			var spriteRenderer = star.GetComponent<SpriteRenderer>();
			spriteRenderer.sprite = starSprites[Random.Range(0, starSprites.Length)];
			spriteRenderer.color = starColor;
      
			// Sorting is overridden only when a layer name is set.
			if (sortingLayerName != null && sortingLayerName != string.Empty) {
				spriteRenderer.sortingLayerName = sortingLayerName;
				spriteRenderer.sortingOrder = orderInLayer;
			}
		}
	}

	void Update() {
		// foreach star in starfield, adjust position based on warping
		foreach (Transform star in transform) {
			var x = star.position.x;
			var y = star.position.y;
			// Each star is kept within a window of extents width centred on the camera, carrying
			// over the overshoot. With width 22 and the camera at x 0, a star at -11.5 moves to
			// 10.5.
			var warpLeftBoundary = Camera.main.transform.position.x - starfieldExtents.x / 2f;
			var warpRightBoundary = Camera.main.transform.position.x + starfieldExtents.x / 2f;
			// warp horizontally
			if (x < warpLeftBoundary) {
				x = warpRightBoundary - (warpLeftBoundary - x);
			}
			else if (x > warpRightBoundary) {
				x = warpLeftBoundary + (x - warpRightBoundary);
			}
			// warp vertically
			var warpBottomBoundary = Camera.main.transform.position.y - starfieldExtents.y / 2f;
			var warpTopBoundary = Camera.main.transform.position.y + starfieldExtents.y / 2f;
			if (y < warpBottomBoundary) {
				y = warpTopBoundary - (warpBottomBoundary - y);
			}
			else if (y > warpTopBoundary) {
				y = warpBottomBoundary + (y - warpTopBoundary);
			}
			star.position = new Vector3(x, y, star.position.z);
		}
	}
}
