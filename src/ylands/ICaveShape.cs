using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Cave shape interface.
    /// </summary>
    public interface ICaveShape
    {
        /// <summary>
        /// Sets the ids of shape and cave.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="caveId">The cave identifier.</param>
        void SetIds(uint shapeId, uint caveId);

        /// <summary>
        /// Assigned through SetIds together with the cave id.
        /// </summary>
        uint ShapeId { get; }

        /// <summary>
        /// Gets the containing blocks [with block sizes].
        /// </summary>
        /// <param name="blockSizes">The block sizes.</param>
        /// <param name="outBlocks">The containing blocks.</param>
        void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks);

        /// <summary>
        /// Distances to surface of a cave shape for given world positions.
        /// </summary>
        /// <param name="worldPositions">World positions input.</param>
        /// <param name="distances">Distances output.</param>
        /// <param name="outputOffsetId">The output offset identifier.</param>
        void DistanceToSurface(Vector3[] worldPositions, float[] distances, int outputOffsetId);

        /// <summary>
        /// Pavement membership for world position.
        /// </summary>
        /// <param name="worldPosition">The world position.</param>
        float PavementMembership(Vector3 worldPosition);

        /// <summary>
        /// Initializes the biotope info from the cave biome piece.
        /// </summary>
        /// <param name="caveBiomePiece">The cave biome piece.</param>
        void InitBiotopeInfo(CaveBiomePiece caveBiomePiece);

        /// <summary>
        /// Initializes helper variables.
        /// </summary>
        void InitHelperVariables();

        /// <summary>
        /// Gets the type of the shape.
        /// </summary>
        CaveShapeType GetShapeType();

        /// <summary>
        /// Does the serialize to byte array.
        /// </summary>
        void DoSerialize(persistence.BinarySerializer bs);

        /// <summary>
        /// Does the deserialize from byte array.
        /// </summary>
        void DoDeserialize(persistence.BinaryDeserializer bd, int ylandSettingsVersion);

        /// <summary>
        /// Inits the noises.
        /// </summary>
        /// <param name="noiseBuilder">The noise builder.</param>
        void InitNoises(YlandNoiseBuildContext noiseBuilder);

        /// <summary>
        /// Asset ids for the wall noise, biotope and vein that this shape uses.
        /// </summary>
        AssetID WallNoise { get; set; }

        /// <summary>
        /// When true, generation keeps the existing wall voxel type in place.
        /// </summary>
        bool DoNotChangeWallVoxelType { get; set; }

        /// <summary>
        /// Both tests compare the shape with the terrain height map: fully above versus partly
        /// above.
        /// </summary>
        bool IsAboveTerrain(HeightMapGenerator heightMapGenerator);

        bool IsPartlyAboveTerrain(HeightMapGenerator heightMapGenerator);

        AssetID BiotopeId { get; set; }

        AssetID Vein { get; set; }

        /// <summary>
        /// Scales how smooth the cave floor is made.
        /// </summary>
        float FloorSmoothMutliplier { get; set; }

        /// <summary>
        /// Generates the joints for a cave part.
        /// </summary>
        /// <param name="joints">The joints.</param>
        /// <param name="partRule">The part rule.</param>
        /// <param name="part">The part.</param>
        /// <param name="rnd">The random generator.</param>
        void GenerateJoints(List<CaveJoint> joints, CaveStructurePassageRulePart partRule, CaveStructurePart part, FastRandom rnd, CaveBlueprintShape ownerBlueprint);

        /// <summary>
        /// Gets the random animal spawn point.
        /// </summary>
        /// <param name="random">The random generator.</param>
        Vector3 GetRandomAnimalSpawnPoint(global::FastRandom random);
    }
}
