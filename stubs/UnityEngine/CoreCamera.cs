// Stand-in for Unity's Camera (a perspective projection, main = first enabled camera tagged "MainCamera"), Screen,
// Resolution, QualitySettings and SystemInfo, written from the calls in src/. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_enabled = new List<Camera>();

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		/// <summary>
		/// Worked out from the screen size and read-only here, unlike Unity, where aspect can be
		/// set and otherwise follows the camera's viewport rect or target texture.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public RenderTexture targetTexture { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }

		public static Camera main
		{
			get
			{
				foreach (Camera c in s_enabled)
					if (c.m_go.tag == "MainCamera") return c;
				return null;
			}
		}

		void OnEnable() { s_enabled.Add(this); }
		void OnDisable() { s_enabled.Remove(this); }

		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0); } }

		// x, y in [0,1] across the view; z = distance in front of the camera along its forward axis.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			float h = TanHalf * v.z;
			return new Vector3(0.5f + v.x / (2f * h * aspect), 0.5f + v.y / (2f * h), v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = TanHalf * position.z;
			var local = new Vector3((2f * position.x - 1f) * h * aspect, (2f * position.y - 1f) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		// From the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 o = ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, nearClipPlane));
			return new Ray(o, (o - transform.position).normalized);
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }

		public static Resolution[] resolutions
		{
			get
			{
				return new[] {
					new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 },
					new Resolution { width = 1920, height = 1080 },
				};
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed string, the same on every machine, unlike Unity, which gives an id of the
		/// device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "standin-device-0000"; } }
	}
}
