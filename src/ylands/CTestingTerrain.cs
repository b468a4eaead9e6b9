/*
 * Holds the terrain testing switches and can log memory use. Each public flag getter is true only
 * when its own switch and the master switch m_Testing are both on. So clearing m_Testing turns
 * every testing override off without touching the individual switches. The component also
 * registers itself as a static Instance, and can start a coroutine that forces garbage collection
 * and appends memory statistics to a text file and a CSV file.
 */
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using System;

namespace ylands
{
public class CTestingTerrain : MonoBehaviour
{
	public bool	m_Testing;
	public bool m_SwimmingOff	 = true;
	public bool	m_TestingMap;
	public bool	m_OnlyOneBlock;
	public bool	m_Generate2x2Blocks;
	public bool	m_DontGenerateAnimals;
	public bool	m_DontGenerateItems;
	public bool	m_DontGenerateVegetation;
	public bool	m_BigVoxels;
	public bool	m_DontBlendTerrain;
	public bool	m_GenerateOnlyOneBiome;
	public int	m_OnlyOneBiomeID = 10;
	public bool m_LogHeightMapGenerationTimes = false;
	public bool m_LogTerrainGenerationTimes = false;
	public bool m_LogCloudsDimensions = false;
	public bool m_RegenerateVegetation = false;

	public static CTestingTerrain Instance { get; private set; }

	void Awake()
	{
		// The most recently awakened component becomes Instance. OnDestroy clears it whichever
		// component is destroyed.
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Loads one block only in testing mode with m_OnlyOneBlock set. Otherwise it loads 4.
	/// </summary>
	public int BlocksToLoadCount => m_Testing && m_OnlyOneBlock ? 1 : 4;

	/// <summary>
	/// Each of the getters below ANDs its switch with m_Testing, so setting a switch alone in the
	/// inspector has no effect.
	/// </summary>
	public bool DontGenerateAnimals => m_DontGenerateAnimals && m_Testing;
	public bool RegenerateVegetation => m_RegenerateVegetation && m_Testing;
	public bool SwimmingOff => m_SwimmingOff && m_Testing;
	public bool GenerateOnlyOneBiome =>	m_GenerateOnlyOneBiome && m_Testing;
	public bool Generate2x2Blocks => m_Generate2x2Blocks && m_Testing;
	public bool LogCloudsDimensions => m_LogCloudsDimensions && m_Testing;
	public bool LogHeightMapGenerationTimes => m_LogHeightMapGenerationTimes && m_Testing;
	public bool LogTerrainGenerationTimes => m_LogTerrainGenerationTimes && m_Testing;
	public bool DontBlendTerrain =>	m_DontBlendTerrain && m_Testing;
	public bool DontGenerateItems => m_DontGenerateItems && m_Testing;
	public bool DontGenerateVegetation => m_DontGenerateVegetation && m_Testing;
	public bool BigVoxels => m_BigVoxels && m_Testing;
	public bool TestingMap => m_TestingMap && m_Testing;
	public bool OnlyOneBlock => m_Testing && m_OnlyOneBlock;

	/// <summary>
	/// The default interval is 10 * 60 = 600 seconds, so one sample every ten minutes. The
	/// coroutine runs on this component and loops until it is stopped or the component is
	/// destroyed.
	/// </summary>
	public void TurnOnGCLog(float logInterval = 10f * 60f) {
		StartCoroutine(LogMemory(logInterval));
	}

    static string ToMB(long bytes) {
        // Converts bytes to mebibytes with two decimals. For example, 1572864 bytes gives "1.50".
        return string.Format("{0:F2}", bytes / 1024f / 1024f);
	}

	IEnumerator LogMemory(float logInterval) {
		// Both files go into a Ylands folder under the user's Documents folder and are named from
		// the current local time. The text file gets the readable report and the CSV file gets one
		// semicolon-separated row per sample.
		var fileNameTxt = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "Ylands" + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".txt";
		var fileNameCsv = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "Ylands" + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".csv";

		// Creates the text file empty, or truncates it if it already exists. Later writes then
		// only append.
		File.Create(fileNameTxt).Dispose();
		yield return YieldersUtil.EndOfFrame;
		yield return YieldersUtil.EndOfFrame;

		using(StreamWriter sw = File.AppendText(fileNameCsv)) {
			// The header columns match the order of the values appended to each CSV row below.
			sw.WriteLine("time[min];mono used[MB];mono heap[MB];total allocated[MB];total reserved[MB];used heap size[MB];total memory[MB]");
		}
		var builder = new StringBuilder();
		while(true) {
			// Collects, unloads unused assets and waits two frames. It then collects again, so the
			// figures are taken after the unload has had time to run.
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return YieldersUtil.EndOfFrame;
			yield return YieldersUtil.EndOfFrame;
            
            System.GC.Collect();

			builder.Remove(0, builder.Length);

			builder.Append("Time:");
			var time = Time.realtimeSinceStartup;
			// Minutes since startup, truncated when cast to int. For example, 150 s gives 2.5 and
			// is logged as 2.
			time /= 60f;
			builder.Append((int) time);
			builder.Append(" min");
			builder.AppendLine();

			builder.Append("Mono: ");
            builder.Append(ToMB(Profiler.GetMonoUsedSize()));
			builder.Append("/");
            builder.Append(ToMB(Profiler.GetMonoHeapSize()));
			builder.Append(" MB");
			builder.AppendLine();

			builder.Append("Total: ");
            builder.Append(ToMB(Profiler.GetTotalAllocatedMemory()));
			builder.Append("/");
            builder.Append(ToMB(Profiler.GetTotalReservedMemory()));
			builder.Append(" MB");
			builder.AppendLine();

			builder.Append("Profiler.usedHeapSize: ");
			builder.Append(ToMB(Profiler.usedHeapSize));
			builder.Append(" MB");
			builder.AppendLine();

			builder.Append("System.GC.GetTotalMemory(false): ");
			builder.Append(ToMB(System.GC.GetTotalMemory(false)));
			builder.Append(" MB");
			builder.AppendLine();

			builder.AppendLine();

			using(StreamWriter sw = File.AppendText(fileNameTxt)) {
				sw.WriteLine(builder.ToString());
			}
            
			builder.Remove(0, builder.Length);

			// The CSV row calls the profiler functions again instead of reusing the text report's
			// strings. The two files can therefore differ slightly for the same sample.
			builder.Append((int) time);
			builder.Append(";");
            builder.Append(ToMB(Profiler.GetMonoUsedSize()));
			builder.Append(";");
            builder.Append(ToMB(Profiler.GetMonoHeapSize()));
			builder.Append(";");
            builder.Append(ToMB(Profiler.GetTotalAllocatedMemory()));
			builder.Append(";");
            builder.Append(ToMB(Profiler.GetTotalReservedMemory()));
			builder.Append(";");
            builder.Append(ToMB(Profiler.usedHeapSize));
			builder.Append(";");
            builder.Append(ToMB(System.GC.GetTotalMemory(false)));

			using(StreamWriter sw = File.AppendText(fileNameCsv)) {
				sw.WriteLine(builder.ToString());
			}
			yield return YieldersUtil.WaitForSeconds(logInterval);
		}
	}

	/// <summary>
	/// Forces a collection and unloads unused assets every 5 seconds for as long as the coroutine
	/// runs.
	/// </summary>
	IEnumerator CallGC() {
		while(true) {
			GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return YieldersUtil.WaitForSeconds(5);
		}
	}
}
}
