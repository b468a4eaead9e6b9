/*
 * Drives every registered ray script once per frame, except while g.IsCleaningUp is set. Init
 * creates the list at scene startup, so it must run before any Add or Remove.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class SegmentParticleRayManager : MonoBehaviour
	{
		[ExecuteOnYlandSceneStartup]
		public static void Init()
		{
			_scripts = new List<SegmentParticleRayScript>();
		}
		
		private void Update()
		{
			if (!g.IsCleaningUp)
			{
				foreach (var script in _scripts)
					script.UpdateMe();
			}
		}

		public static void Add(SegmentParticleRayScript script)
		{
			_scripts.Add(script);
		}

		public static void Remove(SegmentParticleRayScript script)
		{
			_scripts.Remove(script);
		}

		static List<SegmentParticleRayScript> _scripts;
	}
}
