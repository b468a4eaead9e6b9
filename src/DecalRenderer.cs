/*
 * Drives decal rendering for one camera. OnPreCull creates a CullingGroup for this camera once and
 * lets the manager set its spheres and distances. On every cull it refreshes sphere positions,
 * which the manager does at most once per frame, and the sphere count. OnPreRender creates a
 * command buffer once and attaches it before reflections, then clears and refills it each frame.
 * It depends on OnPreCull having already created the culling group, because PrepareCommandBuffer
 * queries that group.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class DecalRenderer : MonoBehaviour
{
	[HideInInspector] public Mesh CubeMesh;

	private CommandBuffer _commandBuffer;
	private CullingGroup _cullingGroup;
	
	#region Rendering

	public void OnPreCull()
	{
		if ( _cullingGroup == null )
		{
			_cullingGroup = new CullingGroup();
			_cullingGroup.targetCamera = GetComponent<Camera>();

			_cullingGroup.SetDistanceReferencePoint( transform );

			// The manager hands over its own sphere array. After this, only the count changes,
			// through UpdateCullingGroup.
			DecalManager.Instance.InitCullingGroup( _cullingGroup );
		}

		DecalManager.Instance.UpdateDecalPositions();
		DecalManager.Instance.UpdateCullingGroup( _cullingGroup );
	}

	public void OnPreRender()
	{
		if ( _commandBuffer == null )
		{
			_commandBuffer = new CommandBuffer();
			_commandBuffer.name = name + "_Decals";

			Camera cam = GetComponent<Camera>();
			cam.AddCommandBuffer( CameraEvent.BeforeReflections, _commandBuffer );
		}

		// Without clearing, the previous frame's draw commands would stay in the buffer and be
		// drawn again.
		_commandBuffer.Clear();

		DecalManager.Instance.PrepareCommandBuffer( _commandBuffer, CubeMesh, _cullingGroup );
	}

	public void OnDestroy()
	{
		// The buffer is removed from the camera and released.
		if ( _commandBuffer != null )
		{
			Camera cam = GetComponent<Camera>();
			if ( cam != null )
				cam.RemoveCommandBuffer( CameraEvent.BeforeReflections, _commandBuffer );
			_commandBuffer.Release();
			_commandBuffer = null;
		}

		if ( _cullingGroup != null )
			_cullingGroup.Dispose();
	}
	#endregion
}
