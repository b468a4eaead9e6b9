/*
 * A pooled decal volume that registers itself with DecalManager when enabled and leaves its list
 * when disabled. The manager gives it a slot through Reset and moves that slot through
 * UpdateIndex, and the bounding sphere methods feed the manager's culling. When fading is on,
 * Reset starts a coroutine that lowers alpha in the decal's property block and then deactivates
 * the object, and OnDisable then removes it from the manager. OnEnable runs before Start, so
 * Start's AddDecal call is skipped by the manager's Index check once the decal is registered.
 */
using UnityEngine;
using System.Collections;

public class Decal : MonoBehaviour
{
	public Material[] Materials;

	public static readonly float FadeOutDuration = 0.5f;

	[HideInInspector] public int NumMaterialsPerVariant = 1;

	// if -1, then we will never fade
	public float FadeAfterSeconds =  -1.0f;

	private float _enableTime;
	/// <summary>
	/// A value of -1 means the decal is not in the manager's list. AddDecal skips any decal whose
	/// Index is not -1, so a second registration does nothing.
	/// </summary>
	private int _index = -1;
	private float _alpha = 1.0f;
	private Material _currentMaterial;
	private MaterialPropertyBlock _materialPropertyBlock;
	private bool _parented;
	/// <summary>
	/// Static and shared by all decals; each Awake writes the same id again.
	/// </summary>
	private static int _alphaID;

	#region Properties
	public int Index
	{
		get { return _index; }
		private set { _index = value; }
	}

	public Material CurrentMaterial
	{
		get { return _currentMaterial; }
	}

	public MaterialPropertyBlock MaterialPropertyBlock
	{
		get { return _materialPropertyBlock; }
	}

	public float Alpha
	{
		get { return _alpha; }
	}

	public bool Parented
	{
		get { return _parented; }
	}
	#endregion

	#region Init

	void Awake()
	{
		_alphaID = Shader.PropertyToID( "_Alpha" );
		_materialPropertyBlock = new MaterialPropertyBlock();
		_materialPropertyBlock.SetFloat( _alphaID, 1.0f );
	}

	void Start()
	{
		InitMaterial();
		DecalManager.Instance.AddDecal( this );
	}

	void OnEnable()
	{
		InitMaterial();

		if ( DecalManager.Instance != null )
			DecalManager.Instance.AddDecal( this );
	}

	void OnDisable()
	{
		if ( DecalManager.Instance != null )
			DecalManager.Instance.RemoveDecal( this );
	}
	#endregion


	/// <summary>
	/// Called by DecalManager.AddDecal with the decal's new slot, which is the last position in the
	/// list. Each call restarts the fade timing from the current time.
	/// </summary>
	public void Reset( int decalIndex )
	{
		_enableTime = Time.time;
		_index = decalIndex;
		_alpha = 1.0f;

		_materialPropertyBlock.SetFloat( _alphaID, _alpha );

		// The check is an exact comparison with -1, so any other value, including 0 or another
		// negative, starts the fade coroutine.
		if ( FadeAfterSeconds != -1.0f )
		{
			StartCoroutine( UpdateDecal() );
		}
	}

	public void SetMaterial( int index )
	{
		// A missing array or an out-of-range index leaves the current material unchanged.
		if ( Materials == null || ( index < 0 || index >= Materials.Length ) )
			return;

		_currentMaterial = Materials[ index ];
	}

	public void SetRandomMaterial()
	{
		if ( Materials == null || (Materials.Length == 0) )
			return;

		// The integer Random.Range excludes its upper bound, so any element can be picked.
		_currentMaterial = Materials[ Random.Range( 0, Materials.Length ) ];
	}

	#region Update decal
	private IEnumerator UpdateDecal()
	{
		yield return new WaitForSeconds( FadeAfterSeconds );

		// Example: the decal is enabled at t=10 with FadeAfterSeconds=2. The wait ends at 12 and
		// fadeEndTime is 12.5, so at t=12.25 alpha is 0.25/0.5 = 0.5.
		float fadeEndTime = _enableTime + FadeAfterSeconds + FadeOutDuration;

		while ( fadeEndTime >= Time.time  )
		{
			_alpha = Mathf.Clamp01( ( fadeEndTime - Time.time ) / FadeOutDuration );
			_materialPropertyBlock.SetFloat( _alphaID, _alpha );

			yield return new WaitForEndOfFrame();
		}

		// disable the decal
		gameObject.SetActive( false );
	}
	#endregion

	/// <summary>
	/// Set to true by SpawnParentedDecal. When a parented decal is removed, the manager queues it
	/// and moves it back under itself in LateUpdate.
	/// </summary>
	internal void SetParented( bool pooled )
	{
		_parented = pooled;
	}

	/// <summary>
	/// Used by RemoveDecal's swap-with-last step to move the decal that took a freed slot, and to
	/// mark the removed decal with -1.
	/// </summary>
	internal void UpdateIndex( int index )
	{
		_index = index;
	}

	/// <summary>
	/// The first material is used only when none is chosen yet, so a SetMaterial or
	/// SetRandomMaterial choice is kept across re-enabling.
	/// </summary>
	internal void InitMaterial()
	{
		if ( _currentMaterial == null &&
			 Materials != null &&
			 (Materials.Length != 0) )
		{
			_currentMaterial = Materials[ 0 ];
		}
	}

	#region Gizmos
	/// <summary>
	/// Draws the unit cube in the decal's local space, which is the volume the decal covers. It
	/// draws a faint fill and a stronger wire outline, both more opaque when the decal is selected.
	/// </summary>
	void DrawGizmo( bool selected )
	{
		if ( !enabled )
			return;

		Color color = new Color( 0.0f, 0.95f, 0.7f, 1.0f );

		color.a = selected ? 0.3f : 0.1f;
		Gizmos.color = color;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawCube( Vector3.zero, Vector3.one );

		color.a = selected ? 0.5f : 0.2f;
		Gizmos.color = color;
		Gizmos.DrawWireCube( Vector3.zero, Vector3.one );
	}

	public void OnDrawGizmos()
	{
		DrawGizmo( selected: false );
	}

	public void OnDrawGizmosSelected()
	{
		DrawGizmo( selected: true );
	}
	#endregion

	/// <summary>
	/// Get position of the decal used in culling
	/// </summary>
	/// <returns></returns>
	public Vector3 GetBoundingSpherePosition()
	{
		return transform.position;
	}

	/// <summary>
	/// Get radius of the decal used in culling
	/// </summary>
	/// <returns></returns>
	public float GetBoundingSphereRadius()
	{
		// The distance from the centre to a corner of the transformed unit cube, so rotation and
		// scale are included. An unscaled decal gives sqrt(0.75) ≈ 0.866.
		float radiusSquared = ( transform.TransformPoint( new Vector3( 0.5f, 0.5f, 0.5f ) ) - transform.position ).sqrMagnitude;
		return Mathf.Sqrt( radiusSquared );
	}
	
	/// <summary>
	/// If decal has a fade out, we check whether it has already faded out completely
	/// </summary>
	/// <returns></returns>
	internal bool IsAlive()
	{
		if ( FadeAfterSeconds == -1.0f )
			return true;

		// The fade end is computed here without the coroutine. The alpha is written only to the
		// property block and not to the Alpha field.
		float fadeEndTime = _enableTime + FadeAfterSeconds + FadeOutDuration;

		if ( fadeEndTime < Time.time )
			return false;

		// we update alpha in the decal's property block
		float alpha = Mathf.Clamp01( ( fadeEndTime - Time.time ) / FadeOutDuration );
		_materialPropertyBlock.SetFloat( _alphaID, alpha );

		return true;
	}
}
