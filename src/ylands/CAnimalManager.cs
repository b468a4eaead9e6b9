using System.Collections.Generic;
using Bolt;
using TerrainEngine;
using ylands.mp;
using UnityEngine;

namespace ylands
{
public sealed class CAnimalManager
{
	public readonly WorldData World;

	public CAnimalManager (WorldData world)
	{
		World = world;
	}

	public IAnimalStructure _animals = new GridAnimalStructure();
	public List<Animal> _activeAnimals = new List<Animal>();
	
	private AIDirector _aiDirector;

	public float SeparationDistance = 1;
	public float SeparationWeight = 0.4f;
	public float CohesionWeight = 0.3f;
	public float AlignementWeight = 0.3f;

	public void StartSimulation ()
	{
		_aiDirector = new AIDirector(this);
		// StopSimulation must run to detach this handler, or the world keeps calling into this
		// manager.
		World.OnSimulateSound += OnSoundPlay;
		_tNextVisibilityUpdate = 0;
	}

	public void Simulate (bool timeFrozen)
	{
		if (!timeFrozen)
		{
			// Update all AI scripts if time is not frozen.
			CAnimalScript.UpdateAnimalsWithEnabledScript();

			// Update animator values (for blending mostly) for everyone
			CAnimalAnimation.UpdateEnabled();
		}
		
		// Update visiblity every 0.3 seconds
		if (!g.IsGameReady)
		{
			return;
		}

		// Unscaled time keeps the visibility cadence running while game time is slowed or frozen.
		if (Time.unscaledTime > _tNextVisibilityUpdate)
		{
			_tNextVisibilityUpdate = Time.unscaledTime + kVisibilityUpdatePeriod;

			if(g.IsClient)
			{
				Client_UpdateVisible();
			}
			else
			{
				Master_UpdateVisibleAndFrozen();
			}
		}
	}

	public void StopSimulation ()
	{
		World.OnSimulateSound -= OnSoundPlay;
	}


	private int _nextUpdateIndex;
	
	// want visibility updated every kVisibilityUpdatePeriod
	private const float kVisibilityUpdatePeriod = 0.3f;
	private float _tNextVisibilityUpdate;

	// this is a variable to average out the visibility update, the cost of this really wasn't an issue originally
	// but as the block sizes have become smaller causing an increase in collider count it's become an issue
	private const int PER_INVOCATION = 7;
	/// <summary>
	/// Squared distance, so animals within 80 units count as close.
	/// </summary>
	private const int VISIBLITY_DIST2 = 80 * 80;
	private const int VERTICAL_VISIBILITY_DIST = 35;
	
	public void BoxCast(Bounds bounds, List<Animal> result)
	{
		_animals.BoxCast(bounds, result);
	}

	public void SphereCast(Vector3 center, float radius, List<Animal> result)
	{
		_animals.SphereCast (center, radius, result);
	}
	
	public void UpdatePosition (Animal animal)
	{
		_animals.UpdatePosition (animal);
	}
	
	public void OnSoundPlay(
		Vector3 pos, 
		AudioReference.AudioStrenghtType strength,
		Entity source)
	{
		// No sound played
		if (strength == 0)
		{
			return;
		}

		float nSoundHearingRange = 0;
		switch (strength)
		{
			case AudioReference.AudioStrenghtType.Silent :
				nSoundHearingRange = 2.5f;
				break;
			case AudioReference.AudioStrenghtType.Normal :
				nSoundHearingRange = 5;
				break;
			case AudioReference.AudioStrenghtType.Loud :
				nSoundHearingRange = 10;
				break;
			case AudioReference.AudioStrenghtType.VeryLoud :
				nSoundHearingRange = 30;
				break;
		}

		// A new list per sound; every animal inside the sphere receives OnSoundHeard, including
		// any source animal.
		var results = new List<Animal>();
		SphereCast(pos, nSoundHearingRange, results);

		foreach (var animal in results)
		{
			animal.OnSoundHeard(pos, source);
		}
	}

	public void FreezeTimeForAnimals(bool freeze)
	{
		g.GameState.World.Time.FreezeAnimals = freeze;
		foreach (Animal a in _activeAnimals)
		{
			// Stops animators outright so frozen animals hold their current pose.
			a.Script.Animation.m_Animator.enabled = !freeze;
		}
	}

	public static List<Animal> GetAnimalsInSphere(Vector3 pos, float radius)
	{
        var ret = new List<Animal>();

        var cols = Physics.OverlapSphere(pos, radius, g.Constant.MaskUnits);
        foreach (var c in cols)
        {
            var script = c.GetComponent<CEntityScript>();
            var animalScript = script as CAnimalScript;
            if (animalScript != null)
            {
                ret.Add(animalScript.Animal);
            }
        }

        return ret;
	}
	
	public void UAddAnimal(AssetID animalID, EntityVariantDescriptor variant, Vector3 position, Quaternion rotation, bool checkPlayerDistance, bool precisePosition)
	{
		// floating animals... :-)
		var chunk = TerrainEngine.WorldEngineExt.GetBlockFromWorldPosition(this.World.Engine, position);
		// Unless precise placement is requested, the height is snapped to the terrain surface at x
		// and z.
		if (!precisePosition)
		{
			// Make sure the animal is on the surface
			position = new Vector3(
				position.x,
				TerrainSurfaceUtility.GetHeight(chunk, position).y,
				position.z);
		}

		// create the animal and through it its script
		Animal newAnimal = Animal.Create(animalID, position, rotation, variant);

		newAnimal.AddToWorld(g.GameState.World, null);
		newAnimal.UAssignGO();
    }

	private void Client_UpdateVisible()
	{
		// client runs a primitive visibility check
		// iteration keeps offseting each update to stagger visiblity changes over time.
		int nextUpdateIndex = 0;
		int n = _activeAnimals.Count;
		// At most 7 animals are checked per pass, e.g. with 20 animals a full sweep takes three
		// passes, about 0.9 s.
		int i = 7 < n ? 7 : n;
		
		if (n == 0)
		{
			return;
		}

		// Modulo keeps the saved index valid after the list shrinks between passes.
		nextUpdateIndex = _nextUpdateIndex % n;
		Vector3 pn = g.Player.Position;
		while (i-- > 0)
		{
			Animal a = _activeAnimals[nextUpdateIndex];
			Vector3 p = a.Transform.position;
			bool isGround = TerrainUtil.IsSolidGround(p - a.Transform.forward * 0.2f);
			// Without a player character form, distance is ignored and only ground contact decides
			// visibility.
			bool visible = isGround && ((Vector3.SqrMagnitude(p - pn) < VISIBLITY_DIST2) || !CGameModeManager.Instance.HasPlayerCharacterForm());
			a.Script.ShowModel(visible);
            nextUpdateIndex = (nextUpdateIndex + 1) % n;
		}

		_nextUpdateIndex = nextUpdateIndex;
	}

	private void Master_UpdateVisibleAndFrozen ()
	{
		int nextUpdateIndex = 0;
		int n = _activeAnimals.Count;
		
		if (n == 0)
		{
			return;
		}
		
		int i = 7 < n ? 7 : n;
		nextUpdateIndex = (_nextUpdateIndex) % n;

		// master runs normal visibility and frozen check
		while (i-- > 0)
		{
			Animal a = _activeAnimals[nextUpdateIndex];
			Vector3 p = a.Transform.position;
			bool isGround = TerrainUtil.IsSolidGround(p) ||
			 				TerrainUtil.IsSolidGround(p - a.Transform.forward * 0.2f);

			// on ground
			float minDist = 100000000;
			float distVertical = 41;
			
			if (g.LocalState != null && g.Player != null)
			{
				minDist = Vector3.SqrMagnitude(a.Transform.position - g.Player.Position);
				distVertical = Mathf.Abs(p.y - g.Player.Position.y);
				
				// hide model - do further checks
				a.Script.ShowModel(((minDist < VISIBLITY_DIST2) && (distVertical < VERTICAL_VISIBILITY_DIST) || !CGameModeManager.Instance.HasPlayerCharacterForm()) && isGround);
			}
			
			if (a.AIState == YFSM.States.Hunting)
			{
				// Hunting animals count as next to a player, so distance never freezes them.
				minDist = 0;
				distVertical = 0;
			}
			else if(isGround)
			{
				var conns = Server.Instance.Connections;
				// Stops scanning connections once a player within 100 units, 10000 squared, is
				// found.
				for(int j=0, e=conns.Count;minDist > 10000 && j< e;j++)
				{
					if (conns[j].Player != null)
					{
						float d = Vector3.SqrMagnitude(p - conns[j].Player.Position);
						minDist = Mathf.Min(minDist, d);
						distVertical = Mathf.Min(distVertical, Mathf.Abs(p.y - conns[j].Player.Position.y));
					}
				}
			}

			// if zombies is too far or wrong gamemode, then remove from scene
            var isDistanceForAnimal = distVertical >= 40;
            // Freezes when no player is within 100 units, when off solid ground, or when 40 or
            // more units away vertically.
            a.Script.SetFrozen(minDist > 10000 || !isGround || isDistanceForAnimal);

			// interval count
			nextUpdateIndex = (nextUpdateIndex + 1) % n;

		}

		_nextUpdateIndex = nextUpdateIndex;
	}
}
}
