/*
 * Hook points a WorldEngine user can set to react to block lifecycle events and to run custom
 * generation and build work. Two context types carry the block being worked on. Each hook defaults
 * to a no-op lambda or an empty array, so it can be invoked without a null check unless it is
 * replaced with null. Background-job delegates receive a TaskThread and a cancel value passed by
 * ref. The build integration delegates also take a FrameUpdateBudget.
 */
using System;

namespace TerrainEngine {
  /// <summary>
  /// Every generation delegate type takes this context, which wraps the TerrainDatas rather than a
  /// TerrainBlock.
  /// </summary>
  public sealed class WorldBlockGenerationContext : WithUserDataBase {
    public TerrainDatas Block;
  }

  public sealed class WorldBlockBuildContext : WithUserDataBase {
    public TerrainBlock Block;
  }

  public sealed class WorldEngineUserLogic {

    public Action<TerrainDatas> OnBlockLoadBegun = _ => { };
    public Action<TerrainDatas> OnBlockLoadCanceled = _ => { };

    public Action<TerrainBlock> OnBlockLoaded = _ => { };
    public Action<TerrainBlock> OnBlockUnloaded = _ => { };

    public Action<TerrainBlock> OnBlockBuildBegun = _ => { };
    public Action<TerrainBlock> OnBlockBuildCanceled = _ => { };
    
    public Action<TerrainBlock> OnBlockBuilt = _ => { };
    public Action<TerrainBlock> OnBlockTornDown = _ => { };

    public Action<TerrainBlock> OnBlockUnloadRequestIssued = _ => { };
    public Action<TerrainBlock> OnBlockUnloadRequestCanceled = _ => { };
    
    public delegate void PrepareGenerationDelegate(WorldBlockGenerationContext context);
    /// <summary>
    /// Because cancel is passed by ref, a job reading it sees changes made to the caller's variable
    /// while the job runs.
    /// </summary>
    public delegate void GenerateDelegate(WorldBlockGenerationContext context, TaskThread thread, ref int cancel);
    public delegate void IntegrateGenerationDelegate(WorldBlockGenerationContext context, TerrainBlock block);
    public delegate void CleanupAfterCanceledGenerationDelegate(WorldBlockGenerationContext context);

    public PrepareGenerationDelegate Generate_Prepare = _ => { };
    /// <summary>
    /// An array, so several background jobs can be registered; the shared empty instance means zero
    /// jobs by default.
    /// </summary>
    public GenerateDelegate[] Generate_BackgroundJob = EmptyArray<GenerateDelegate>.Instance;
    public IntegrateGenerationDelegate Generate_IntegrateBackgroundJob = (cbc, _) => { };

    public CleanupAfterCanceledGenerationDelegate Generate_CleanupAfterCancel = _ => { };

    public delegate void PrepareBuildDelegate(WorldBlockBuildContext context);
    public delegate void BuildDelegate(WorldBlockBuildContext context, TaskThread Thread, ref int cancel);
    public delegate void BeginIntegrateBuildDelegate(WorldBlockBuildContext context);
    /// <summary>
    /// Unlike the generation integration step, this one receives a budget and returns a bool.
    /// </summary>
    public delegate bool IntegrateBuildDelegate(WorldBlockBuildContext context, FrameUpdateBudget budget);
    public delegate void CleanupAfterCanceledBuildDelegate(bool isGameThread, WorldBlockBuildContext context);

    public PrepareBuildDelegate Build_Prepare = _ => { };

    public BuildDelegate[] Build_BackgroundJob = EmptyArray<BuildDelegate>.Instance;

    public BeginIntegrateBuildDelegate Build_BeginIntegrateBackgroundJob = (context) => { };
    /// <summary>
    /// Several integration steps can be registered here; each one is given the same budget type.
    /// </summary>
    public IntegrateBuildDelegate[] Build_IntegrateBackgroundJob = EmptyArray<IntegrateBuildDelegate>.Instance;

    /// <summary>
    /// The no-op default ignores both the game-thread flag and the context.
    /// </summary>
    public CleanupAfterCanceledBuildDelegate Build_CleanupAfterCancel = (b,c) => { };
  }
}
