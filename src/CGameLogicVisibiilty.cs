/*
 * Shows the renderers of game-logic entities only to a player who has the SEE_GAME_LOGIC passive
 * skill. The static helper adds this component when the entity counts as game logic and removes it
 * otherwise. Once added, a coroutine applies the skill check to every child renderer once a
 * second.
 */
using System.Collections;
using UnityEngine;
using ylands;

public class CGameLogicVisibiilty : MonoBehaviour
{
	private Renderer[] m_Renderers;

    public static void AddOrDestroyDependingOnClass(Entity entity, GameObject hostObject) {
	    // An entity counts as game logic when its prototype has the GameLogic tag without
	    // DummyObject, or when its item prototype has GameLogic.
	    bool isGameLogic = entity.Prototype.Class.Contains(KnownTags.GameLogic)
	                       && !entity.Prototype.Class.Contains(KnownTags.DummyObject);
	    if (!isGameLogic) {
	        var itemProto = ItemUtils.GetItemPrototype(entity);
            
	        if (itemProto != null && itemProto.Class.Contains(KnownTags.GameLogic)) {
	            isGameLogic = true;
	        }
	    }

	    if (isGameLogic) {
	        hostObject.AddMissingComponent<CGameLogicVisibiilty>();
	    } else {
	        Destroy(hostObject.GetComponent<CGameLogicVisibiilty>());
	    }
	}

	private void Start()
	{
		m_Renderers = GetComponentsInChildren<Renderer>();
		StartCoroutine(CheckVisibility());
	}

    void OnDisable() {
        StopAllCoroutines();
    }

    void OnEnable() {
        StartCoroutine(CheckVisibility());
    }

    private IEnumerator CheckVisibility()
	{
		while (true) {
			// Renderers are cached in Start, so loops that run before it do nothing.
			if (g.Player != null && m_Renderers != null) {
				foreach (var renderer in m_Renderers) {
					renderer.enabled = g.Player.HasPassiveSkill(PlayerAttribute.SEE_GAME_LOGIC);
				}
			}
			yield return YieldersUtil.WaitForSeconds(1);
		}
	}
}
