/*
 * Builds a set of bird flight paths between yland centres once at start, then advances every bird
 * each frame. Init lists every pair of ylands with its distance and keeps the pairs within 400
 * units of the shortest. FixIfNotFullyConnected then adds the shortest link for ylands left
 * outside the graph grown from the first kept pair. Each kept pair becomes one FlockingBird
 * parented under this object. Update drives the birds only after Init sets _initDone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class BirdFlocksManager : CSingleton<BirdFlocksManager>
    {
        /// <summary>
        /// Set only at the end of a completed Init, and Init runs only from Start. If the game
        /// state was missing then, this stays false and Update never moves the birds.
        /// </summary>
        bool _initDone = false;

        /// <summary>
        /// Filled by CreateBirdPath with one bird per kept pair, then walked by Update each frame.
        /// </summary>
        public List<FlockingBird> Birds = new List<FlockingBird>();

        /// <summary>
        /// Both ends share one height drawn from 700 to 800, so each path is level, and a centre's
        /// x and y become world x and z. The bird starts at a random fraction of the way along the
        /// path: 0.25 places it a quarter of the way from the first yland.
        /// </summary>
        private void CreateBirdPath(int yland1, int yland2)
        {
            var ycp = g.GameState.Settings.mYlandCenters[yland1].Position;
            var randomHight = Random.Range(700f, 800f);

            var birPath1 = new Vector3(ycp.x, randomHight, ycp.y);

            var ycp2 = g.GameState.Settings.mYlandCenters[yland2].Position;
            var birPath2 = new Vector3(ycp2.x, randomHight, ycp2.y);

            var randomPoint = Vector3.Lerp(birPath1, birPath2, Random.value);
            FlockingBird bird = new FlockingBird(birPath1, birPath2, randomPoint);
            Birds.Add(bird);
            bird.GO.transform.parent = transform;
        }
        /// <summary>
        /// One candidate path: two yland indices, the first lower than the second, and the distance
        /// between their centres, used for sorting and the threshold.
        /// </summary>
        struct Edge
        {
            public int yland1;
            public int yland2;
            public float distance;
            public Edge(int yland1, int yland2, float distance)
            {
                this.yland1 = yland1;
                this.yland2 = yland2;
                this.distance = distance;
            }
        }

        void Start()
        {
            Init();
        }

        void Init()
        {
            if (g.GameState == null)
            {
                return;
            }
            
            // With a single yland there is no pair to fly between, so the whole object is switched
            // off.
            if (g.GameState.Settings.mYlandCount == 1)
            {
                this.gameObject.SetActive(false);
                return;
            }
            var ylands = g.GameState.Settings.mYlandCenters;
            List<Edge> edges = new List<Edge>();
            for (int i = 0; i < g.GameState.Settings.mYlandCount; i++)
            {
                // Starting j at i + 1 lists each unordered pair once, so n ylands give n(n-1)/2
                // edges; 4 ylands give 6.
                for (int j = i + 1; j < g.GameState.Settings.mYlandCount; j++)
                {
                    edges.Add(new Edge(i, j, Vector3.Distance(ylands[i].Position, ylands[j].Position)));
                }
            }
            // Sorted shortest first, so edges[0] sets the threshold below and the repair step
            // meets shorter links before longer ones.
            edges.Sort((Edge x, Edge y) => x.distance.CompareTo(y.distance));
            List<Edge> finalEdges = new List<Edge>();

            // Only pairs strictly shorter than the shortest plus 400 are kept. With a shortest of
            // 1000, an edge of 1399 stays and one of 1400 is dropped.
            float maxDistance = edges[0].distance + 400;
            for (int i = 0; i < edges.Count; i++)
            {
                if (edges[i].distance < maxDistance)
                {
                    finalEdges.Add(edges[i]);
                }
            }           
            // Repair runs before birds are created, so any edge it appends also gets a bird.
            FixIfNotFullyConnected(finalEdges, edges, ylands.Length);

            for (int i = 0; i < finalEdges.Count; i++)
            {
                CreateBirdPath(finalEdges[i].yland1, finalEdges[i].yland2);
            }       

            Debug.LogFormat("ORIGIN PATH COUNT {0}, NEW PATH COUNT {1} ", edges.Count, finalEdges.Count);

            _initDone = true;
        }

        /// <summary>
        /// Grows a connected set from the first kept edge by sweeping the kept edges, each sweep
        /// absorbing every edge that touches the set. It allows as many sweeps as there are kept
        /// edges and returns once every yland is reached. For each yland still outside, the first
        /// edge in the sorted full list that joins it directly to the set is appended. The set is
        /// not extended while appending, so a yland whose links lead only to other outside ylands
        /// gets no edge.
        /// </summary>
        void FixIfNotFullyConnected(List<Edge> finalEdges, List<Edge> edges, int ylandCount)
        {
            HashSet<int> notConnected = new HashSet<int>();
            for (int i = 0; i < ylandCount; i++)
            {
                notConnected.Add(i);
            }
            HashSet<int> connected = new HashSet<int>();

            connected.Add(finalEdges[0].yland1);
            connected.Add(finalEdges[0].yland2);

            notConnected.Remove(finalEdges[0].yland1);
            notConnected.Remove(finalEdges[0].yland2);

            for (int i = 0; i < finalEdges.Count; i++)
            {
                for (int j = 0; j < finalEdges.Count; j++)
                {
                    if (connected.Contains(finalEdges[j].yland1) || connected.Contains(finalEdges[j].yland2))
                    {
                        connected.Add(finalEdges[j].yland1);
                        connected.Add(finalEdges[j].yland2);

                        notConnected.Remove(finalEdges[j].yland1);
                        notConnected.Remove(finalEdges[j].yland2);
                    }
                }
                if (notConnected.Count == 0)
                {
                    return;
                }
            }

            foreach (int i in notConnected)
            {
                for (int j = 0; j < edges.Count; j++)
                {
                    if (edges[j].yland1 == i && connected.Contains(edges[j].yland2) || edges[j].yland2 == i && connected.Contains(edges[j].yland1))
                    {
                        finalEdges.Add(edges[j]);
                        break;
                    }
                }
            }
        }

        void Update()
        {
            if (!_initDone)
            {
                return;
            }
            foreach (var bird in Birds)
            {
                bird.UpdateBird();
            }
        }
    }
}
