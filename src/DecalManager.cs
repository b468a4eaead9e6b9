using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class DecalManager : MonoBehaviour
{
	/// <summary>
	/// Upper limit of one DrawMeshInstanced batch, and the size of the matrix and alpha arrays.
	/// </summary>
	private static readonly int MaxInstanceCount = 100;
	
	public DecalPoolDesc[] DecalPoolDescriptors;
	public int MaxDecalCount = 2000;
	public float MaxDecalDrawDistance = 100.0f;

	private static DecalManager _instance;
	private List<Decal> _decals = new List<Decal>();
	private BoundingSphere[] _decalBVs;
	private int[] _cullingGroupIndices;
	private Decal[] _decalsToRender;
	private Matrix4x4[] _decalWorldMatrices = new Matrix4x4[ MaxInstanceCount ];
	private float[] _decalAlphas = new float[ MaxInstanceCount ];
	private float[] _cullingGroupDistances;
	private MaterialPropertyBlock _instanceMaterialPropertyBlock;
	private int _alphaID;
	private RenderTargetIdentifier[] _diffuseMRT = new RenderTargetIdentifier[] { BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.CameraTarget };
	private Decal[][] _decalPools;
	private int[] _currentDecalIndices;
	private DecalComparer _decalComparer = new DecalComparer();

	public static DecalManager Instance
	{
		get { return _instance; }
	}

	#region Init

	public void Awake()
	{
		_instance = this;

		// These arrays have a fixed size, and AddDecal refuses decals past MaxDecalCount, so
		// indices stay in range. Changing MaxDecalCount after Awake has no effect.
		_decalBVs = new BoundingSphere[ MaxDecalCount ];
		_cullingGroupIndices = new int[ MaxDecalCount ];
		_decalsToRender = new Decal[ MaxDecalCount ];
		// Two distance bands. QueryIndices with band 0 returns only decals closer than
		// MaxDecalDrawDistance.
		_cullingGroupDistances = new[] { MaxDecalDrawDistance, MaxDecalDrawDistance * 10.0f };

		_alphaID = Shader.PropertyToID( "_Alpha" );
		_instanceMaterialPropertyBlock = new MaterialPropertyBlock();
		_instanceMaterialPropertyBlock.SetFloatArray( _alphaID, _decalAlphas );
	}

	public void Start()
	{
		InitializeDecalPools();
	}

	private void InitializeDecalPools()
	{
		if ( DecalPoolDescriptors == null )
			return;

		_decalPools = new Decal[ DecalPoolDescriptors.Length ][];
		_currentDecalIndices = new int[ DecalPoolDescriptors.Length ];

		for ( int i = 0; i < _decalPools.Length; i++ )
		{
			uint capacity = DecalPoolDescriptors[ i ].Capacity;
			// A descriptor with no prefab gets an empty pool. Spawning from it would then fail on
			// the modulo by zero length.
			if ( DecalPoolDescriptors[ i ].Prefab == null )
				capacity = 0;

			_decalPools[ i ] = new Decal[ capacity ];

			// pool decals
			for ( int j = 0; j < capacity; j++ )
			{
				var prefabInstance = Object.Instantiate( DecalPoolDescriptors[ i ].Prefab );
				prefabInstance.transform.parent = transform;

				var decal = prefabInstance.GetComponent<Decal>();
				if ( decal == null )
					Debug.LogError( "Missing Decal component" );

				// Deactivated right away. The OnEnable/OnDisable pair then lists and unlists the
				// decal as it is spawned and disabled.
				decal.gameObject.SetActive( false );
				_decalPools[ i ][ j ] = decal;
			}
		}
	}
	#endregion

	public void OnDestroy()
	{
		_instance = null;
	}

	#region Manage decals
	/// <summary>
	/// Each decal is pooled and pool have fixed capacity. When there are no more decals in pool for given 'decalType',
	/// we just take the first one and reuse it.
	/// </summary>
	/// <param name="decalType"></param>
	/// <param name="position"></param>
	/// <param name="dir"></param>
	/// <returns></returns>
	public Decal SpawnDecal( int decalType, Vector3 position, Vector3 dir )
	{
		if ( _decalPools == null )
			return null;

		// Only the upper bound is checked. A negative decalType is not rejected here.
		if ( decalType >= _decalPools.Length )
			return null;

		// take decal from current pool, set it up in world and return it to caller 
		var decalIndex = _currentDecalIndices[ decalType ];
		// Round-robin cursor. When every pooled decal is in use, the oldest one is moved and
		// reused.
		_currentDecalIndices[ decalType ] = ( _currentDecalIndices[ decalType ] + 1 ) % _decalPools[ decalType ].Length;
		var decal = _decalPools[ decalType ][ decalIndex ];
		decal.gameObject.SetActive( false );
		decal.transform.SetParent( transform, false );
		decal.transform.position = position;
		// Setting right first and then up points the decal's up axis along dir. The right vector
		// ends up only roughly pointing up.
		decal.transform.right = Vector3.up;
		decal.transform.up = dir;

		decal.gameObject.SetActive( true );
		decal.SetParented( false );
		_removedDecalsToReparent.Remove( decal.GetInstanceID() );

		return decal;
	}

	public Decal SpawnParentedDecal( int decalType, Transform parent )
	{
		if ( _decalPools == null )
			return null;

		if ( decalType >= _decalPools.Length )
			return null;

		// take decal from current pool, set it up in world and return it to caller 
		var decalIndex = _currentDecalIndices[ decalType ];
		_currentDecalIndices[ decalType ] = ( _currentDecalIndices[ decalType ] + 1 ) % _decalPools[ decalType ].Length;
		var decal = _decalPools[ decalType ][ decalIndex ];

		decal.gameObject.SetActive( false );
		decal.gameObject.SetActive( true );
		decal.transform.SetParent( parent, false );
		decal.SetParented( true );

		// This decal may have been disabled earlier this frame. Dropping it from the pending set
		// stops LateUpdate from pulling it off its new parent.
		_removedDecalsToReparent.Remove( decal.GetInstanceID() );

		return decal;
	}

	/// <summary>
	/// If some strange condition happens, causing to much decals to be alive, we just ignore the decal
	/// Otherwise we evict decal to array and init "culling bounding volume" for it
	/// </summary>
	/// <param name="decal"></param>
	public void AddDecal( Decal decal )
	{
		// too many decals - should never happen I hope :-)
		if ( _decals.Count >= MaxDecalCount )
		{
			Debug.Log( "Too many active decals" );
			return;
		}

		// do not eviction one decal multiple times :-)
		if ( decal.Index != -1 )
			return;

		// evict decal to array
		_decals.Add( decal );

		// init index
		decal.Reset( _decals.Count - 1 );

		// setup initial bounding volume for culling
		_decalBVs[ decal.Index ].radius = decal.GetBoundingSphereRadius();
		_decalBVs[ decal.Index ].position = decal.GetBoundingSpherePosition();
	}

	/// <summary>
	/// If decal is disabled, we remove it from "culling volume list" and from array of decals too
	/// </summary>
	/// <param name="decal"></param>
	public void RemoveDecal( Decal decal )
	{
		// Swap-remove: the last entry fills the gap and takes over its index and bounding sphere,
		// so the list and the culling spheres stay dense and aligned.
		int lastDecalIndex = _decals.Count - 1;

		int current = decal.Index;
		if ( current == -1 )
			return;

		// remove decal from culling list array
		_decals[ current ] = _decals[ lastDecalIndex ];
		_decals[ current ].UpdateIndex( current );
		_decalBVs[ current ] = _decalBVs[ lastDecalIndex ];

		// update removed decal's index (culling list array no longer contains decal)
		decal.UpdateIndex( -1 );

		_decals.RemoveAt( lastDecalIndex );

		// Reparenting is deferred to LateUpdate. This happens inside OnDisable, which may have
		// been triggered by the parent's own deactivation.
		if ( decal.Parented )
			_removedDecalsToReparent[ decal.GetInstanceID() ] = decal.gameObject;
	}

	void LateUpdate()
	{
		// Returns the removed parented decals to the manager, inactive, so they can be spawned
		// again.
		var enumerator = _removedDecalsToReparent.GetEnumerator();
		while ( enumerator.MoveNext() )
		{
			var pair = enumerator.Current;
			pair.Value.SetActive( false );
			pair.Value.transform.SetParent( this.transform, false );
		}

		_removedDecalsToReparent.Clear();
	}
	#endregion

	private int _frameIndex = -1;
	private Dictionary<int, GameObject> _removedDecalsToReparent = new Dictionary<int, GameObject>();

	/// <summary>
	/// Force bounding sphere position update
	/// </summary>
	internal void UpdateDecalPositions()
	{
		// update only once per frame
		if ( _frameIndex == Time.frameCount )
			return;

		for ( int i = 0; i < _decals.Count; i++ )
		{
			// update bounding volume of decals
			_decalBVs[ i ].position = _decals[ i ].GetBoundingSpherePosition();
		}

		_frameIndex = Time.frameCount;
	}

	internal void PrepareCommandBuffer( CommandBuffer commandBuffer, Mesh mesh, CullingGroup cullingGroup )
	{
		// do the visibility solve & do the culling
		int numVisibleDecals = cullingGroup.QueryIndices( true, 0, _cullingGroupIndices, 0 );

		if ( numVisibleDecals == 0 )
			return;

		// Writes into GBuffer0 and the camera target, and uses the camera depth. The normals
		// buffer is exposed as _NormalsCopy so shaders can read it.
		commandBuffer.SetRenderTarget( _diffuseMRT, BuiltinRenderTextureType.CameraTarget );
		commandBuffer.SetGlobalTexture( "_NormalsCopy", BuiltinRenderTextureType.GBuffer2 );

		int numDecalsToRender = 0;

		// create 'visible decal list'
		for ( int i = 0; i < numVisibleDecals; i++ )
		{
			// add visible decal to array to render
			Decal visibleDecal = _decals[ _cullingGroupIndices[ i ] ];
			_decalsToRender[ numDecalsToRender++ ] = visibleDecal;
		}

		// if there is no decal to render, just leave
		if ( numDecalsToRender == 0 )
			return;

		// sort decals by material to be able to instance decals
		System.Array.Sort( _decalsToRender, 0, numVisibleDecals, _decalComparer );

		// render decals instanced or not instanced
		Decal currentDecal = _decalsToRender[ 0 ];
		int numInstances = 1;
		int lastInstancedDecalIndex = 1;

		_decalWorldMatrices[ 0 ] = _decalsToRender[ 0 ].transform.localToWorldMatrix;
		_decalAlphas[ 0 ] = currentDecal.Alpha;

		// Walks runs of equal materials. A run of one uses DrawMesh with the decal's own property
		// block. Longer runs use DrawMeshInstanced, with the alpha array uploaded just before the
		// draw.
		for ( int i = 1; i < numVisibleDecals; i++ )
		{
			if ( _decalsToRender[ i ].CurrentMaterial.GetInstanceID() != currentDecal.CurrentMaterial.GetInstanceID() )
			{
				if ( numInstances == 1 )
				{
					commandBuffer.DrawMesh( mesh, currentDecal.transform.localToWorldMatrix, currentDecal.CurrentMaterial, 0, 0, currentDecal.MaterialPropertyBlock );
				}
				else
				{
					_instanceMaterialPropertyBlock.SetFloatArray( _alphaID, _decalAlphas );
					commandBuffer.DrawMeshInstanced( mesh, 0, currentDecal.CurrentMaterial, 0, _decalWorldMatrices, numInstances, _instanceMaterialPropertyBlock );
				}

				// Reset to 0 because the increment below counts the decal that starts the new run.
				numInstances = 0;
				lastInstancedDecalIndex = 0;
				currentDecal = _decalsToRender[ i ];
			}

			// draw at most MaxInstanceCount decals in one instanced call
			if ( numInstances == MaxInstanceCount )
			{
				_instanceMaterialPropertyBlock.SetFloatArray( _alphaID, _decalAlphas );
				commandBuffer.DrawMeshInstanced( mesh, 0, currentDecal.CurrentMaterial, 0, _decalWorldMatrices, numInstances, _instanceMaterialPropertyBlock );
				numInstances = 0;
				lastInstancedDecalIndex = 0;
				currentDecal = _decalsToRender[ i ];
			}

			++numInstances;
			_decalWorldMatrices[ lastInstancedDecalIndex ] = _decalsToRender[ i ].transform.localToWorldMatrix;
			_decalAlphas[ lastInstancedDecalIndex++ ] = _decalsToRender[ i ].Alpha;
		}

		if ( numInstances == 1 )
		{
			commandBuffer.DrawMesh( mesh, currentDecal.transform.localToWorldMatrix, currentDecal.CurrentMaterial, 0, 0, currentDecal.MaterialPropertyBlock );
		}
		else if ( numInstances > 1 )
		{
			_instanceMaterialPropertyBlock.SetFloatArray( _alphaID, _decalAlphas );
			commandBuffer.DrawMeshInstanced( mesh, 0, currentDecal.CurrentMaterial, 0, _decalWorldMatrices, numInstances, _instanceMaterialPropertyBlock );
		}
	}

	internal void InitCullingGroup( CullingGroup cullingGroup )
	{
		// update culling structures
		cullingGroup.SetBoundingSpheres( _decalBVs );
		// The array stays MaxDecalCount long. Only the first _decals.Count spheres take part in
		// culling.
		cullingGroup.SetBoundingSphereCount( _decals.Count );
		cullingGroup.SetBoundingDistances( _cullingGroupDistances );
	}

	internal void UpdateCullingGroup( CullingGroup cullingGroup )
	{
		cullingGroup.SetBoundingSphereCount( _decals.Count );
	}

	// helper class to sort decals by their materials instance id
	public class DecalComparer : IComparer<Decal>
	{
		public int Compare( Decal a, Decal b )
		{
			// Descending by instance ID. Only the grouping matters, not the direction.
			return b.CurrentMaterial.GetInstanceID().CompareTo( a.CurrentMaterial.GetInstanceID() );
		}
	}
}
