/*
 * Tracks frame times while Running is set and reports minimum, maximum and average FPS plus whole
 * seconds in scene, with Setup creating one instance kept across scene loads.
 */
using System;
using UnityEngine;

namespace ylands {
public class YlandsSceneStats : MonoBehaviour {
	
	private double _avg;
	private double _samples;
	private double _total;
	private double _min = double.MaxValue;
	private double _max = double.MinValue;
	private bool _running = false;
	/// <summary>
	/// The lowest FPS comes from the longest frame: 0.05 s gives 20.
	/// </summary>
	public int MinFps { get { return (_max != double.MinValue)? Mathf.FloorToInt ((float)(1.0 / _max)) : 0; } }
	public int MaxFps { get { return (_min != double.MaxValue)? Mathf.FloorToInt ((float)(1.0 / _min)) : 0; } }
	public int AvgFps { get { return (_avg != 0)? Mathf.FloorToInt ((float)(1.0 / _avg)) : 0; } }
	public int TimeInScene { get { return (int)_total; } }
	public bool Running { get { return _running; } set { _running = value; } }
	static public YlandsSceneStats Instance { get; private set; }

	void Update () {
		if (_running) {
			double d = Time.deltaTime;
			_total += d;
			_min = Math.Min (_min, d);
			_max = Math.Max (_max, d);
			// Running mean: after one 0.02 s frame, a 0.04 s frame gives 0.02 + 0.5 × 0.02 = 0.03.
			_avg = _avg + (1.0 / (_samples + 1)) * (d - _avg);
			_samples++;
		}
	}

	[OrderedRuntimeInitializeOnLoadMethod]
	static void Setup() {
		GameObject go = new GameObject("YlandsFpsAverage");
		Instance = go.AddComponent<YlandsSceneStats>();
		GameObject.DontDestroyOnLoad(go);
	}
}}
