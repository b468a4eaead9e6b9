/*
 * Answers which biotopes apply at a world x/z point by finding the nearest biome piece center in
 * one of two 2D trees, one built from land pieces and one from sea pieces. Each tree is paired
 * with an array of packed base, wet beach and rock biotope IDs, stored in the tree's permuted
 * order so a returned site index reads its data directly. Near the boundary between two sites, a
 * noise module decides which of the two nearest wins, which gives an uneven border. Callers supply
 * a QueryContext whose buffers each query overwrites.
 */
using System;
using System.Collections.Generic;
using LibNoise;

namespace ylands
{
    /// <summary>
    /// Wrapper type for a long which is internally partitioned into three 12-bit regions holding
    /// biotope IDs.
    /// </summary>
    public struct PackedBiotopeInfo
    {
        public PackedBiotopeInfo(int baseBiotope, int beachBiotope, int rockBiotope)
        {
            // Each ID must fit in 12 bits (0..4095); a larger ID spills into the next field.
            _packed = baseBiotope | ((long)beachBiotope << 12) | ((long)rockBiotope << 24);
        }
        private readonly long _packed;
        /// <summary>
        /// Each getter shifts its field down and masks 12 bits. Packing 5, 7, 9 gives 5 + 7*4096 +
        /// 9*16777216, and BeachBiotope reads (value &gt;&gt; 12) &amp; 0xFFF = 7.
        /// </summary>
        public int BaseBiotope { get { return (int)(_packed & 0xFFF); } }
        public int BeachBiotope { get { return (int)((_packed >> 12) & 0xFFF); } }
        public int RockBiotope { get { return (int)((_packed >> 24) & 0xFFF); } }
    }

    /// <summary>
    /// Acceleration structure for lookup queries of BiotopeInfo-data.
    /// </summary>
    public sealed class BiotopeQueryAccelerator
    {
        /// <summary>
        /// Per-caller scratch buffers. Results holds the two nearest hits and is overwritten by
        /// each GetNearestSiteIndex call, so one context must not serve two queries at once.
        /// </summary>
        public class QueryContext
        {
            public readonly Static2dTree.Result[] Results;
            public readonly FloatPriorityQueue<Static2dTree.PQElem> Queue;

            public QueryContext()
            {
                Results = new Static2dTree.Result[2];
                Queue = new FloatPriorityQueue<Static2dTree.PQElem>(100);
            }
        }

        public BiotopeQueryAccelerator(YlandSettings settings)
            : this(settings.DB, settings.mBiomeAreaID, settings.mBiotopePiecesLand,
                   settings.mBiotopePiecesSea)
        {
        }

        public BiotopeQueryAccelerator(DataSource db, AssetID biomeAreaId,
                                       List<BiomePieceData> lands, List<BiomePieceData> seas)
        {
            _borderNoise = BiomeGenerator.CreateBiomeBorderTransitionNoise();

            // Fallback for an empty list: a single site at the origin carrying the biome area's
            // sea biotope, so a query still has a site to find.
            List<BiomePieceData> defaultPiece = new List<BiomePieceData>
            {
                new BiomePieceData(UnityEngine.Vector2.zero, db.GetBiomeArea(biomeAreaId).SeaBiotope.ID)
            };

            BuildTreeAndData(db, lands.Count > 0 ? lands : defaultPiece, out _landAccelerator, out _landData);
            BuildTreeAndData(db, seas.Count > 0 ? seas : defaultPiece, out _seaAccelerator, out _seaData);

            // With both lists empty, the sea side reuses the land tree and data, which were built
            // from the same fallback piece.
            if (lands.Count == seas.Count && lands.Count == 0)
            {
                _seaAccelerator = _landAccelerator;
                _seaData = _landData;
            }
        }

        public int GetNearestSiteIndex(float x, float z,
                                       Static2dTree accelerator, QueryContext context)
        {
            Static2dTree.Result[] results = context.Results;
            Static2dTree.Point test = new Static2dTree.Point { _0 = x, _1 = z };
            int count = accelerator.KnnSmallN(test, context.Queue, 2, results);

            // Make nearest first.
            if (count > 1)
            {
                if (results[0].Dist2 > results[1].Dist2)
                {
                    Swapper.Swap(ref results[0], ref results[1]);
                }

                // The test compares the difference of squared distances, not of distances, against
                // 3.6 squared (12.96). With Dist2 values 100 and 110 the gap is 10, so the noise
                // sign may pick the second site. With 100 and 120, the nearest always wins.
                float distanceThreshold = 3.6f;
                float dist2 = (results[1].Dist2 - results[0].Dist2);
                if ((dist2 < distanceThreshold * distanceThreshold) &&
                    (_borderNoise.GetValue(x, 0, z) >= 0))
                {
                    return results[1].Index;
                }
            }

            return results[0].Index;
        }

        /// <summary>
        /// The land flag chooses which tree and data array answer the query.
        /// </summary>
        public PackedBiotopeInfo GetBiotopeInfo(float x, bool land, float z,
                                                QueryContext context)
        {
            if (land)
            {
                int siteIndex = GetNearestSiteIndex(x, z, _landAccelerator, context);
                return _landData[siteIndex];
            }
            else
            {
                int siteIndex = GetNearestSiteIndex(x, z, _seaAccelerator, context);
                return _seaData[siteIndex];
            }
        }

        #region Private fields
        private Static2dTree _seaAccelerator;
        private PackedBiotopeInfo[] _seaData;

        private Static2dTree _landAccelerator;
        private PackedBiotopeInfo[] _landData;

        private IModule _borderNoise;
        #endregion

        #region Private methods
        /// <summary>
        /// Tree points take a piece center's x and y as the query's x and z.
        /// </summary>
        private void BuildTreeAndData(DataSource db, List<BiomePieceData> pieces, out Static2dTree tree, out PackedBiotopeInfo[] data)
        {
            var points = new Static2dTree.Point[pieces.Count];
            for (int i = 0; i < pieces.Count; ++i)
            {
                var p = pieces[i];
                points[i] = new Static2dTree.Point { _0 = p.center.x, _1 = p.center.y };
            }

            // Build the tree
            int[] permutation = new int[pieces.Count];
            // BuildTree reorders the sites and fills permutation with the input piece for each
            // tree index. The loop below follows that mapping, so data[i] describes the site the
            // tree reports as index i.
            tree = Static2dTree.BuildTree(points, 10, permutation);

            // Build packed biome information array
            data = new PackedBiotopeInfo[pieces.Count];
            for (int i = 0; i < pieces.Count; ++i)
            {
                var source = pieces[permutation[i]];
                int baseBiotope = (int)(source.biotopeID);

                data[i] = CreatePackedInfo(db, baseBiotope);
            }
        }

        /// <summary>
        /// Looks up the base biotope and packs it with its WetBeach and BiotopeRock IDs, using 0
        /// for a missing one.
        /// </summary>
        public PackedBiotopeInfo CreatePackedInfo(DataSource db, int baseBiotope)
        {
            Biotope b = db.GetBiotope(new AssetID(baseBiotope));
            int beachBiotope = b.WetBeach != null ? b.WetBeach.ID.m_Id : 0;
            int rockBiotope = b.BiotopeRock != null ? b.BiotopeRock.ID.m_Id : 0;
            return new PackedBiotopeInfo(baseBiotope, beachBiotope, rockBiotope);
        }
        #endregion

    }
}
