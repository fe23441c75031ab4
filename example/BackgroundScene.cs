// Scene "Background", loaded additively by Global.Awake (so Global.Instance exists while it wakes): the
// BackgroundReferences with the tutorial, sandbox and final stages, Pluto and its cracks, Kevin, the ending,
// the stage scenery that StageVariation switches, and the decoration (Starfield, TilingBackground, Parallax,
// ParallaxedParticles). Scenery sits behind the play plane (z > 0); placeholder art is blank sprites.
using UnityEngine;

static class BackgroundScene
{
	public static void Build()
	{
		GameObject root = SceneKit.Go("Background", null, false);
		Transform t = root.transform;
		BackgroundReferences b = root.AddComponent<BackgroundReferences>();
		b.tutorialStage = Scenery("TutorialStage", t, new Vector3(0f, 0f, 30f), false);
		b.sandboxStage = Scenery("SandboxStage", t, new Vector3(0f, 0f, 30f), false);

		b.finalStage = Scenery("FinalStage", t, new Vector3(0f, 0f, 40f), false);
		b.pluto = Scenery("Pluto", b.finalStage.transform, new Vector3(0f, 25f, 0f), true);
		b.plutoCracks = Scenery("PlutoCracks", b.pluto.transform, new Vector3(0f, 0f, -0.1f), false);
		b.kevin = Scenery("Kevin", b.finalStage.transform, new Vector3(8f, 20f, -1f), true);
		b.kevin.AddComponent<Animator>();
		b.finalePlayerPos = SceneKit.Go("FinalePlayerPos", t).transform;
		b.finalePlayerPos.position = new Vector3(0f, -10f, 0f);
		b.finaleCameraPos = SceneKit.Go("FinaleCameraPos", t).transform;
		b.finaleCameraPos.position = new Vector3(0f, -4f, 0f);

		b.ending = SceneKit.Go("Ending", t, false);
		b.endingEarth = Scenery("EndingEarth", b.ending.transform, new Vector3(0f, 0f, 30f), true);
		b.endingEarth.AddComponent<Animator>();

		b.staticElements = SceneKit.Go("StaticElements", t);
		StageVariation v = b.staticElements.AddComponent<StageVariation>();
		Transform s = b.staticElements.transform;
		int levels = Global.Instance.levelCount;
		v.stageSpecificObjects = new GameObject[levels];
		for (int i = 0; i < levels - 1; i++)
			v.stageSpecificObjects[i] = Scenery("Stage" + (i + 1) + "Scenery", s, new Vector3(-15f + 10f * i, 10f, 35f), false);
		v.stageSpecificObjects[levels - 1] = b.finalStage;
		v.randomlySelectedObjects = new[] {
			Scenery("NebulaRed", s, new Vector3(20f, -10f, 60f), false),
			Scenery("NebulaBlue", s, new Vector3(-20f, 15f, 60f), false),
			Scenery("NebulaGold", s, new Vector3(5f, 20f, 60f), false),
		};

		Starfield stars = SceneKit.Go("Starfield", t).AddComponent<Starfield>();
		stars.transform.position = new Vector3(0f, 0f, 50f);
		// Parallax follows the player's moves, as the near layer does; Starfield and TilingBackground wrap what moves.
		stars.gameObject.AddComponent<Parallax>();
		stars.depth = 50f;
		stars.starCount = 40;
		GameObject star = SceneKit.Prefab("Star");
		star.AddComponent<SpriteRenderer>();
		stars.starPrefab = star;
		stars.starSprites = new[] { Sprite.Blank("Star", 0.1f, 0.1f), Sprite.Blank("BigStar", 0.2f, 0.2f) };

		GameObject dust = SceneKit.Go("DustTiles", t);
		for (int i = 0; i < 4; i++)
			Scenery("Dust" + i, dust.transform, new Vector3(i % 2 == 0 ? -20f : 20f, i < 2 ? -20f : 20f, 20f), true);
		// Parallax ahead of TilingBackground: each move shifts the tiles, then wraps them.
		dust.AddComponent<Parallax>();
		dust.AddComponent<TilingBackground>();

		GameObject near = SceneKit.Go("NearLayer", t);
		near.transform.position = new Vector3(0f, 0f, 15f);
		Scenery("Rock", near.transform, new Vector3(10f, -6f, 0f), true);
		near.AddComponent<Parallax>();

		GameObject motes = SceneKit.Go("Motes", t);
		motes.transform.position = new Vector3(0f, 0f, 5f);
		motes.AddComponent<ParticleSystem>().simulationSpace = ParticleSystemSimulationSpace.World;
		motes.AddComponent<ParallaxedParticles>();

		root.SetActive(true);
	}

	// A blank sprite object, local position given.
	static GameObject Scenery(string name, Transform parent, Vector3 localPosition, bool active)
	{
		GameObject go = SceneKit.Go(name, parent, active);
		go.transform.localPosition = localPosition;
		go.AddComponent<SpriteRenderer>().sprite = Sprite.Blank(name, 4f, 4f);
		return go;
	}
}
