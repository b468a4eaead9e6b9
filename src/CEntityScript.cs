/*
 * Binds an Entity to its GameObject and manages what hangs off that binding. AttachModel stores
 * the entity, enables the component, places and layers the object, applies adornments, notifies
 * aspects and then hides the renderers. DetachModel undoes this, drains the token list and forces
 * every temporary material allocation to be released. Renderer visibility is a counter of enable
 * and disable votes. Materials come in two kinds: permanent per-renderer copies that OnDestroy
 * destroys, and reference-counted temporary instances whose originals are saved so they can be
 * restored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands;

/// <summary>
/// Node of a singly linked list owned by one CEntityScript; OnEntityDetached runs when DetachModel
/// empties that list.
/// </summary>
public abstract class EntityScriptDataToken {
	public EntityScriptDataToken Next;
	public virtual void OnEntityDetached(CEntityScript script) {
	}
}

public class CEntityScript : MonoBehaviour
{
	public Entity Entity {
		get {
			return _entity;
		}
		private set {
			_entity = value;
		}
	}

    /// <summary>
    /// Returns Yuid.Empty while no entity is attached.
    /// </summary>
    public Yuid Uid {
        get { return Entity != null ? Entity.Uid : Yuid.Empty; }
    }

    protected Entity _entity;
	private EntityScriptDataToken _tokenListHead;
	private Collider _collider;
	private Renderer[] _renderers;
	private Material[] _exclusiveMaterials;
	private EntityScriptAspect _aspectHead;
	/// <summary>
	/// Number of AllocateTemporaryExclusiveMaterials calls not yet matched by a release.
	/// </summary>
	private int _temporaryMaterialsRefcount;
	/// <summary>
	/// First half holds the temporary instances and second half the saved originals, one slot per
	/// renderer in each half.
	/// </summary>
	private Material[] _temporaryMaterialData;
	/// <summary>
	/// Sum of enable (+1) and disable (-1) votes; renderers are shown only while it is above zero.
	/// </summary>
	private int _toggleRenderersCounter;

	public Collider Collider {
		get {
			// Finds the first collider among the children; a null result is not cached, so the
			// lookup repeats on each access while none exists.
			return _collider ?? (_collider = GetComponentInChildren<Collider>());
		}
	}

	/// <summary>
	/// Filled once, here or in Awake, so renderers added to the children afterwards are not
	/// included.
	/// </summary>
	public Renderer[] Renderers {
		get {
			return _renderers ?? (_renderers = GetComponentsInChildren<Renderer>());
		}
	}

	/// <summary>
	/// Pushes onto the head and overwrites Next, so a token must not already be in a list; the
	/// newest token is found first.
	/// </summary>
	public void AddToken(EntityScriptDataToken token) {
		token.Next = _tokenListHead;
		_tokenListHead = token;
	}

	/// <summary>
	/// Walks from the newest token and returns the first one that is a T or derives from it, or
	/// null when none does.
	/// </summary>
	public T FindToken<T>() where T : EntityScriptDataToken {
		T firstMatch = null;
		EntityScriptDataToken curr = _tokenListHead;

		while (curr != null) {
			if ((firstMatch = curr as T) != null) {
				break;
			}
			curr = curr.Next;
		}
		return firstMatch;
	}

	/// <summary>
	/// Unlinks by reference; a token not in the list only produces an error log.
	/// </summary>
	public void RemoveToken(EntityScriptDataToken token) {
		EntityScriptDataToken prev = null;
		EntityScriptDataToken curr = _tokenListHead;

		while (curr != null) {
			if (curr == token) {
				if (prev != null) {
					prev.Next = curr.Next;
				} else {
					_tokenListHead = curr.Next;
				}
				return;
			}
			prev = curr;
			curr = curr.Next;
		}
		Debug.LogErrorFormat("invalid remove token {0} from entity {1}", token, Entity);
	}

	// to enable and disable renderer based on spell effect etc.
	// -1 is modifier to disable renderer
	// +1 is modifier to enable renderer which takes lower priority than force
	// forced +1 is modifier to enable renderer which takes higher priority than force
	public void EnableRenderers(bool enable, bool force = false) 
	{
		// Example: after a reset the counter is 0; disable gives -1, then enable gives 0, so the
		// renderers stay hidden. A forced call discards earlier votes and sets 1 or 0.
		_toggleRenderersCounter += enable ? 1 : -1;
		if (force) {
			_toggleRenderersCounter = enable ? 1 : 0;
		}

		var toggle = _toggleRenderersCounter > 0;
		_DoEnableRenderers(toggle);
	}

    /// <summary>
    /// Hides everything and clears the votes, so a single enable shows the renderers again;
    /// AttachModel calls this last.
    /// </summary>
    public virtual void _ResetRenderersToDefault() {
        ToggleEntityRenderers(false);
        _toggleRenderersCounter = 0;
    }

    public virtual void _DoEnableRenderers(bool enableRenderers) {
        ToggleEntityRenderers(enableRenderers);
    }

	protected void ToggleEntityRenderers(bool enableRenderers) {
		foreach (var renderer in Renderers) {
			renderer.enabled = enableRenderers;
		}
	}

    public bool IsRenderersEnabled() {
        return _toggleRenderersCounter > 0;
    }

	public Material[] ExclusiveMaterials {
		get {
			return _exclusiveMaterials;
		}
		private set {
			_exclusiveMaterials = value;
		}
	}

    public bool HasTemporaryMaterials {
        get {
            return _temporaryMaterialsRefcount > 0;
        }
    }

	/// <summary>
	/// On the first call, copies each renderer's shared material into a new Material and assigns
	/// it. Later calls return the same array, and OnDestroy destroys these copies.
	/// </summary>
	internal Material[] _EnsureExclusiveMaterials() {
		if (ExclusiveMaterials == null) {
            var renderers = Renderers;

            int numMaterials = renderers.Length;
			ExclusiveMaterials = new Material[numMaterials];

			for (int i = 0; i < renderers.Length; ++i) {
				ExclusiveMaterials[i] = new Material(renderers[i].sharedMaterial);
				renderers[i].material = ExclusiveMaterials[i];
			}
		}
		return ExclusiveMaterials;
	}

    // these materials will be idenpendent instances that can be modified without messing
    // up the prefab - but only for the duration of the temporary state
    public ArraySegment<Material> TemporaryExclusiveMaterials {
        get {
            if (_temporaryMaterialsRefcount > 0) {
                // Outside an allocation this returns an empty default segment.
                return new ArraySegment<Material>(_temporaryMaterialData, 0, _temporaryMaterialData.Length / 2);
            }
            return new ArraySegment<Material>();
        }
    }

    // allocate a set of exclusive materials which can be swapped into/out the renderers
    public ArraySegment<Material> AllocateTemporaryExclusiveMaterials() {
        // Only the first allocation swaps materials; nested calls only raise the count and receive
        // the same segment.
        if (_temporaryMaterialsRefcount == 0) {
            int rendererCount = Renderers.Length;
            if (_temporaryMaterialData == null) {
                // Sized once from the renderer count at the first allocation and reused
                // afterwards.
                _temporaryMaterialData = new Material[rendererCount * 2];
            }

            // copy the renderer's shared materials:
            // instance material goes into renderers,
            // original material gets copied to second half of temp array for saving
            Material prev = null;
            for (int i = 0; i < rendererCount; ++i) {
                var sharedMaterial = _renderers[i].sharedMaterial;
                // Adjacent renderers with the same shared material share one cached instance; for
                // materials A,A,B the first half becomes x,x,y with two Acquire calls. A,B,A makes
                // three calls.
                if (object.ReferenceEquals(sharedMaterial, prev)) {
                    _temporaryMaterialData[i] = _temporaryMaterialData[i - 1];
                } else {
                    _temporaryMaterialData[i] = RawMaterialCache.Acquire(sharedMaterial);
                    prev = sharedMaterial;
                }
                _temporaryMaterialData[i + rendererCount] = sharedMaterial;
                _renderers[i].sharedMaterial = _temporaryMaterialData[i];
            }
        }
        ++_temporaryMaterialsRefcount;
        return TemporaryExclusiveMaterials;
    }

    // release temporary materials and revert to replaced originals
    public void ReleaseTemporaryExclusiveMaterials() {
        if (_temporaryMaterialsRefcount > 0) {
            // Only the release that brings the count to zero restores the originals. The static
            // helper list makes sure an instance shared by adjacent renderers is released once, so
            // x,x,y gives Release(x) and Release(y).
            if (--_temporaryMaterialsRefcount == 0) {
                int rendererCount = _renderers.Length;
                for (int i = 0; i < rendererCount; ++i) {
                    var instance = _temporaryMaterialData[i];
                    bool release = true;
                    for (int k = 0; k < _releaseTemporaryHelper.Count; ++k) {
                        if (object.ReferenceEquals(_releaseTemporaryHelper[k], instance)) {
                            release = false;
                            break;
                        }
                    }
                    if (release) {
                        _releaseTemporaryHelper.Add(instance);
                        RawMaterialCache.Release(instance);
                    }

                    _renderers[i].sharedMaterial = _temporaryMaterialData[rendererCount + i];
                    _temporaryMaterialData[i] = null;
                    _temporaryMaterialData[rendererCount + i] = null;
                }

            }
            // Cleared after each call because the list is static and shared by all entity scripts.
            _releaseTemporaryHelper.Clear();
        }
    }

    public void ReplaceDefaultMaterial(int rendererIndex, Material sharedMaterial) {
        Renderers[rendererIndex].sharedMaterial = sharedMaterial;
        if (_temporaryMaterialsRefcount > 0) {
            // While temporary materials are active, the saved original is replaced too, so the
            // final release restores this material and not the old one.
            _temporaryMaterialData[rendererIndex + _renderers.Length] = sharedMaterial;
        }
    }

	protected void Awake() {
		if (_renderers == null) {
			_renderers = GetComponentsInChildren<Renderer>();
		}
	}

    public void OnDestroy() {
        // Destroys the permanent copies, and the first-half temporary instances if an allocation
        // is still outstanding.
        if (ExclusiveMaterials != null) {
            for (int i = 0; i < ExclusiveMaterials.Length; ++i) {
                Destroy(ExclusiveMaterials[i]);
            }
        }
        if (_temporaryMaterialData != null && _temporaryMaterialsRefcount > 0) {
            int half = _temporaryMaterialData.Length / 2;
            for (int i = 0; i < half; ++i) {
                Destroy(_temporaryMaterialData[i]);
            }
        }
    }

	/// <summary>
	/// Entity is set before the component is enabled. Renderers are hidden after OnModelAttached,
	/// so visibility starts from zero votes. A second attach only logs an error.
	/// </summary>
	public void AttachModel(Entity entity) {
		if (Entity == null) {
			Entity = entity;

			// Enable after Entity property is set so Update() will be called
			enabled = true;

			OnModelAttached();

			_ResetRenderersToDefault();
			
			FreezeTimeHelper.OnEntityModelAttached(this);
		} else {
			Debug.LogError("Trying to attach entity when one is already attached" + name);
		}
	}

	public void DetachModel() {
		if (Entity != null) {

			FreezeTimeHelper.OnEntityModelDetached(this);

			OnModelDetached();

			Entity = null;

			enabled = false;
		} else {
			Debug.LogError("Trying to detach entity when none is attached" + name);
		}
		// Detaches the whole list before calling back, so tokens added during a callback start a
		// new list. Clearing Next lets each token be added again later.
		var token = _tokenListHead;
		_tokenListHead = null;
		while (token != null) {
			var next = token.Next;
			token.Next = null;
			token.OnEntityDetached(this);
			token = next;
		}
		// This and the token drain also run when no entity was attached.
		while (_temporaryMaterialsRefcount > 0) {
            ReleaseTemporaryExclusiveMaterials();
        }
	}

	protected virtual void OnModelAttached() {
		transform.localPosition = Entity.Position;
		transform.localRotation = Entity.Orientation;

		// Objects on the units layer keep it; others go to the buildings layer when the prototype
		// has the BuildingMaterials tag, and to the static interactive layer otherwise.
		if (gameObject.layer != g.Constant.LayerUnits)
		{
			if (Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials))
			{
				gameObject.layer = g.Constant.LayerBuildings;
			}
			else
			{
				gameObject.layer = g.Constant.LayerStaticInteractive;
			}
		}

		CGameLogicVisibiilty.AddOrDestroyDependingOnClass(Entity, gameObject);

		ReaplyAdornments();

		var aspects = StaticListInstance<EntityScriptAspect>.ClearAndGet();
		// The aspect chain is built only on the first attach, from all child aspects including
		// inactive ones, and head insertion reverses their order.
		if (_aspectHead == null) {
			GetComponentsInChildren<EntityScriptAspect>(true, aspects);
			for (int i = 0; i < aspects.Count; ++i) {
				aspects[i].Next = _aspectHead;
				_aspectHead = aspects[i];
			}
		}

		for (var curr = _aspectHead; curr != null; curr = curr.Next) {
			// Unity's destroyed-object test: the walk stops at the first destroyed aspect.
			if (!curr) {
				break;
			}
			curr.OnAttachedToEntityObject(Entity);
		}

		if (g.IsScenarioEditorMode) {
			g.Editor.EntityModelAttached(this);
		}
	}

	public void OnVisibilityChanged(bool visible) {

		// Visibility counts as one ordinary vote, not a forced one.
		EnableRenderers(visible);

		if (visible)
		{
			for (var aspect = _aspectHead; aspect != null; aspect = aspect.Next)
			{
				aspect.OnEntityBecameVisible();
			}
		}
		else
		{
			for (var aspect = _aspectHead; aspect != null; aspect = aspect.Next)
			{
				aspect.OnEntityBecameInvisible();
			}
		}
	}

	protected virtual void OnModelDetached() {
		if (g.IsScenarioEditorMode) {
			g.Editor.EntityModelDetached(this);
		}
		for (var aspect = _aspectHead; aspect != null; aspect = aspect.Next) {
			aspect.OnDetachedFromEntityObject();
		}
	}

	private void ReaplyAdornments()
	{
		if (Entity != null)
		{
			var adornments = Entity.Adornments;
			if (adornments.Enabled)
			{
				var cObjectScript = GetComponent<ColorableObjectScript>();
				if (cObjectScript)
				{
					// The per-renderer copies exist before DoAdorn runs on the
					// ColorableObjectScript.
					_EnsureExclusiveMaterials();
					adornments.DoAdorn(cObjectScript);
				}
				else
				{
					Debug.LogErrorFormat("missing ColorObjectScript on {0}", name);
				}

			}
		}
	}

	/// <summary>
	/// Scratch list used only inside ReleaseTemporaryExclusiveMaterials.
	/// </summary>
	private static List<Material> _releaseTemporaryHelper = new List<Material>(32);
}
