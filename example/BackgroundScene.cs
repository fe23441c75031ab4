using UnityEngine;

static class BackgroundScene {
	public static void Build() {
	}
}
