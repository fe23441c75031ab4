using UnityEngine;

static class GameScene {
	public static void Build() {
	}
}
