using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Reads a generated world from its height map: the biome analysis and the preview map of the
	/// creation screen (land area, whole area, a coloured picture), and the sea-floor depth map
	/// that the water shader reads. Height map units are 0.75 m, the sea level is height 0, and
	/// the biome analysis works in squares of 100 units.
	/// </summary>
	public static class MapAnalyzer
	{
		const float HeightMapUnitInMetres = 0.75f;
		const float AnalysisBlockWidth = 100f;

		/// <summary>
		/// Sea deeper than this shows as the deepest value of the depth map.
		/// </summary>
		const float MaxWaterDepth = 64f;

		/// <summary>
		/// Margin of sea kept in the depth map around the outermost yland centres, in metres.
		/// </summary>
		const float WaterDepthMapMargin = 1000f;

		/// <summary>
		/// Runs the biome analysis, then samples the height map on a grid of granularity pixels per
		/// analysis square over the analysed region. Returns null once abort is set.
		/// </summary>
		public static MapGenerationResult AnalyzeYlandsMap(YlandSettings settings, BiomeGenerator biom, HeightMapGenerator hmGen,
			MapPreviewColors colors, ref int abort, Action<string> progressReport, int granularity)
		{
			biom.OnAnalyzeProgressChanged = progressReport;
			biom.AnalyzeBiomes(settings, hmGen);
			if (Thread.VolatileRead(ref abort) != 0)
				return null;

			BiomeGenerator.ExportData export = biom.CreateExportData();
			Rect region = GetAnalysedRegion(export);

			float step = AnalysisBlockWidth / granularity;
			int width = Mathf.Max(1, Mathf.CeilToInt(region.width / step));
			int height = Mathf.Max(1, Mathf.CeilToInt(region.height / step));
			var pixels = new Color32[width * height];
			int landPixels = 0;

			for (int z = 0; z < height; z++)
			{
				if (Thread.VolatileRead(ref abort) != 0)
					return null;

				float hz = region.yMin + (z + 0.5f) * step;
				for (int x = 0; x < width; x++)
				{
					float hx = region.xMin + (x + 0.5f) * step;
					float h = hmGen.GetRealHeight(hx, hz);
					if (h >= settings.Ground0Y)
						landPixels++;
					pixels[z * width + x] = colors.GetColor(h * HeightMapUnitInMetres);
				}
			}

			double pixelArea = (double)(step * HeightMapUnitInMetres) * (step * HeightMapUnitInMetres);
			return new MapGenerationResult
			{
				area = landPixels * pixelArea,
				areaWithWater = (double)width * height * pixelArea,
				mapTextureColors = pixels,
				imageWidth = width,
				imageHeight = height,
				biomeExportData = export,
				seaBlockBounds = GetBlockBounds(settings, region)
			};
		}

		/// <summary>
		/// Fills depthMapRaw (resolution x resolution, row by row from the map position) with the
		/// sea depth on a worker thread; the returned function gives the progress, 1 when done.
		/// Each texel holds the depth as a shade, 255 for MaxWaterDepth metres or more.
		/// </summary>
		public static Func<float> CreateDepthMapAsync(YlandSettings settings, HeightMapGenerator hmGen, int resolution, Color32[] depthMapRaw)
		{
			Vector2 mapPosition, mapSize;
			GetWaterDepthTextureMetaData(settings, out mapPosition, out mapSize);

			int rowsDone = 0;
			var worker = new Thread(() =>
			{
				for (int z = 0; z < resolution; z++)
				{
					float worldZ = mapPosition.y + (z + 0.5f) * mapSize.y / resolution;
					for (int x = 0; x < resolution; x++)
					{
						float worldX = mapPosition.x + (x + 0.5f) * mapSize.x / resolution;
						float heightMetres = hmGen.GetRealHeight(worldX / HeightMapUnitInMetres, worldZ / HeightMapUnitInMetres) * HeightMapUnitInMetres;
						byte depth = (byte)(Mathf.Clamp01(-heightMetres / MaxWaterDepth) * 255f);
						depthMapRaw[z * resolution + x] = new Color32(depth, depth, depth, 255);
					}
					Interlocked.Increment(ref rowsDone);
				}
			});
			worker.IsBackground = true;
			worker.Start();

			return () => (float)Thread.VolatileRead(ref rowsDone) / resolution;
		}

		/// <summary>
		/// The world square the depth map covers: the yland centres with a margin of sea around
		/// them, in metres.
		/// </summary>
		public static void GetWaterDepthTextureMetaData(YlandSettings settings, out Vector2 mapPosition, out Vector2 mapSize)
		{
			Vector2 min = Vector2.zero, max = Vector2.zero;
			if (settings.mYlandCenters != null && settings.mYlandCenters.Length > 0)
			{
				min = max = settings.mYlandCenters[0].Position;
				foreach (YlandCenter center in settings.mYlandCenters)
				{
					min = Vector2.Min(min, center.Position);
					max = Vector2.Max(max, center.Position);
				}
			}

			float side = Mathf.Max(max.x - min.x, max.y - min.y) + 2f * WaterDepthMapMargin;
			Vector2 middle = (min + max) * 0.5f;
			mapSize = new Vector2(side, side);
			mapPosition = middle - mapSize * 0.5f;
		}

		/// <summary>
		/// The region the biome analysis covered, from its land and sea sites (height map units),
		/// grown by half an analysis square on each side.
		/// </summary>
		static Rect GetAnalysedRegion(BiomeGenerator.ExportData export)
		{
			var sites = new List<BiomePieceData>(export.BiotopeSitesLand);
			sites.AddRange(export.BiotopeSitesSea);
			if (sites.Count == 0)
				return new Rect(-AnalysisBlockWidth * 0.5f, -AnalysisBlockWidth * 0.5f, AnalysisBlockWidth, AnalysisBlockWidth);

			Vector2 min = sites[0].center, max = sites[0].center;
			foreach (BiomePieceData site in sites)
			{
				min = Vector2.Min(min, site.center);
				max = Vector2.Max(max, site.center);
			}
			float half = AnalysisBlockWidth * 0.5f;
			return Rect.MinMaxRect(min.x - half, min.y - half, max.x + half, max.y + half);
		}

		/// <summary>
		/// The region in terrain blocks: x, y are the lowest block x and z, z, w the highest.
		/// </summary>
		static VectorI4 GetBlockBounds(YlandSettings settings, Rect region)
		{
			float blockWidth = settings.mVoxelsInChunk.x * settings.mChunksInBlock.x;
			return new VectorI4
			{
				x = Mathf.FloorToInt(region.xMin * HeightMapUnitInMetres / blockWidth),
				y = Mathf.FloorToInt(region.yMin * HeightMapUnitInMetres / blockWidth),
				z = Mathf.FloorToInt(region.xMax * HeightMapUnitInMetres / blockWidth),
				w = Mathf.FloorToInt(region.yMax * HeightMapUnitInMetres / blockWidth)
			};
		}
	}
}
