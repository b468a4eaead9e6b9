/*
 * Keeps a spatial index of animals on a flat grid of 12-unit square cells over the XZ plane. It
 * holds two dictionaries in step: one maps each animal to its cell, the other maps each cell to a
 * list of animals. Callers must Add an animal before UpdatePosition or Remove, and must call
 * UpdatePosition after the animal moves. Queries find animals through their stored cell but test
 * their live Position, so a moved animal that was not updated is searched in its old cell.
 * SphereCast and BoxCast loop over the range of cells that covers the query and test each animal
 * in those cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class GridAnimalStructure : IAnimalStructure
    {
        /// <summary>
        /// A cell index is floor(coordinate / 12). For example, x = -1 gives cell -1 and x = 25
        /// gives cell 2.
        /// </summary>
        private const float CELL_WIDTH = 12f;
        private const float CELL_HALF_WIDTH = CELL_WIDTH / 2;

        /// <summary>
        /// Written by Add and UpdatePosition. Remove and UpdatePosition read it with the indexer,
        /// so the animal must already have been added.
        /// </summary>
        private Dictionary<Animal, VectorI2> _AnimalToCellPosition;
        /// <summary>
        /// Empty lists are never taken out. Queries also create an empty list for every cell they
        /// scan, through GetOrCreateList.
        /// </summary>
        private Dictionary<VectorI2, List<Animal>> _AnimalsByCells;
        public GridAnimalStructure()
        {
            _AnimalToCellPosition = new Dictionary<Animal, VectorI2>();
            _AnimalsByCells = new Dictionary<VectorI2, List<Animal>>();
        }
        VectorI2 WorldPosToCellPos(float x, float z)
        {
            return new VectorI2(Mathf.FloorToInt(x / CELL_WIDTH), Mathf.FloorToInt(z / CELL_WIDTH));
        }
        VectorI2 WorldPosToCellPos(Vector3 worldPos)
        {
            return new VectorI2(Mathf.FloorToInt(worldPos.x / CELL_WIDTH), Mathf.FloorToInt(worldPos.z / CELL_WIDTH));
        }
        /// <summary>
        /// Returns the cell's minimum corner at height 0, not its center. For example, cell (1,-2)
        /// gives (12, 0, -24).
        /// </summary>
        Vector3 CellPosToWorldPos(VectorI2 cellPos)
        {
            return new Vector3(cellPos.x * CELL_WIDTH, 0, cellPos.y * CELL_WIDTH);
        }
        VectorI2 AnimalPosToCellPos(Animal animal)
        {
            return new VectorI2(Mathf.FloorToInt(animal.Position.x / CELL_WIDTH), Mathf.FloorToInt(animal.Position.z / CELL_WIDTH));
        }
        List<Animal> GetOrCreateList(VectorI2 cellPos)
        {
            List<Animal> result = null;
            if (!_AnimalsByCells.TryGetValue(cellPos, out result))
            {
                result = new List<Animal>();
                _AnimalsByCells[cellPos] = result;
            }
            return result;
        }
        public void Add(Animal animal)
        {
            VectorI2 cellPos = AnimalPosToCellPos(animal);
            // A second Add of the same animal overwrites its map entry but appends it to a list
            // again, so the earlier list entry stays.
            _AnimalToCellPosition[animal] = cellPos;
            GetOrCreateList(cellPos).Add(animal);
        }
        public void Remove(Animal animal)
        {
            VectorI2 cellPos = _AnimalToCellPosition[animal];
            _AnimalToCellPosition.Remove(animal);
            _AnimalsByCells[cellPos].Remove(animal);
        }
        public void UpdatePosition(Animal animal)
        {
            VectorI2 oldCellPos = _AnimalToCellPosition[animal];
            VectorI2 newCellPos = AnimalPosToCellPos(animal);
            // Lists change only when the cell index changes. Movement inside one cell costs only
            // two lookups.
            if (oldCellPos != newCellPos)
            {
                _AnimalToCellPosition[animal] = newCellPos;
                _AnimalsByCells[oldCellPos].Remove(animal);
                GetOrCreateList(newCellPos).Add(animal);
            }
        }
        void SphereCastCell(Vector3 center, float radiusSq, VectorI2 cell, List<Animal> result)
        {
            var animalsInCell = GetOrCreateList(cell);
            int l_i = animalsInCell.Count;
            Animal animalInCell;
            for (int i = 0; i < l_i; i++)
            {
                animalInCell = animalsInCell[i];
                Vector3 delta = center - animalInCell.Position;
                // Height is zeroed, so the test is a vertical cylinder. The strict less-than
                // leaves out an animal exactly at the radius.
                delta.y = 0;
                if (delta.sqrMagnitude < radiusSq)
                {
                    result.Add(animalInCell);
                }
            }
        }
        public bool SphereCast(Vector3 center, float radius, List<Animal> result)
        {
            // The caller's list is emptied, so the result holds only this query's matches.
            result.Clear();

            float radiusSq = radius * radius;
            // Widens the radius by half a cell diagonal to cull whole cells by their centers. For example,
            // radius 10 culls cells whose center is more than about 18.5 away.
            float cellHalfDiagonal = CELL_HALF_WIDTH * Mathf.Sqrt(2f);
            float cornerRadiusSq = (radius + cellHalfDiagonal) * (radius + cellHalfDiagonal);
            // Cell bounds of the query square. For example, center (0,0) with radius 10 spans
            // -10..10, which gives cells -1..0 on both axes.
            VectorI2 minCell = WorldPosToCellPos(center.x - radius, center.z - radius);
            VectorI2 maxCell = WorldPosToCellPos(center.x + radius, center.z + radius);
            VectorI2 scanCell;

            float cellCenterX;
            float cellCenterZ;
            float cellDistanceSq;
            for (int x = minCell.x; x <= maxCell.x; x++)
            {

                for (int z = minCell.y; z <= maxCell.y; z++)
                {
                    // Cell centers are offset by half a cell. Cell -1 has its center at -6, and
                    // cell 0 at 6.
                    cellCenterX = x * CELL_WIDTH + CELL_HALF_WIDTH;
                    cellCenterZ = z * CELL_WIDTH + CELL_HALF_WIDTH;

                    cellDistanceSq = (center.x - cellCenterX) * (center.x - cellCenterX) + (center.z - cellCenterZ) * (center.z - cellCenterZ);
                    if (cellDistanceSq > cornerRadiusSq)
                    {
                        // if the distance between the 2 centers is greater that the distance between the sphere center and the corner of the cell, no need to test
                        continue;
                    }

                    scanCell.x = x;
                    scanCell.y = z;
                    SphereCastCell(center, radiusSq, scanCell, result);
                }
            }

            return result.Count > 0;
        }
        /// <summary>
        /// Unlike SphereCast, this method does not clear result. Matches are appended to whatever
        /// the caller passed, and the return value counts those earlier items too.
        /// </summary>
        public bool BoxCast(Bounds bounds, List<Animal> result)
        {
            VectorI2 minCell = WorldPosToCellPos(bounds.min.x, bounds.min.z);
            VectorI2 maxCell = WorldPosToCellPos(bounds.max.x, bounds.max.z);
            VectorI2 scanCell;

            for (int x = minCell.x; x <= maxCell.x; x++)
            {
                for (int z = minCell.y; z <= maxCell.y; z++)
                {
                    scanCell.x = x;
                    scanCell.y = z;
                    BoxCastCell(bounds, scanCell, result);
                }
            }
            return result.Count > 0;
        }
        void BoxCastCell(Bounds bounds, VectorI2 cell, List<Animal> result)
        {
            var animalsInCell = GetOrCreateList(cell);
            int l_i = animalsInCell.Count;
            Animal animalInCell;
            for (int i = 0; i < l_i; i++)
            {
                animalInCell = animalsInCell[i];
                // Bounds.Contains also checks height, unlike the flat distance test in SphereCast.
                if (bounds.Contains(animalInCell.Position))
                {
                    result.Add(animalInCell);
                }
            }
        }
    }
}
