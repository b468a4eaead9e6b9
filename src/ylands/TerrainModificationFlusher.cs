/*
 * Delays settle updates for entities by 0.1 seconds of unpaused real time, and only when the game
 * mode has a player character form. LateUpdate fires WuSettleStaticEntity for every entry that is
 * due.
 */
namespace ylands
{
  using System.Collections.Generic;
  using UnityEngine;

  class TerrainModificationFlusher : CSystemComponentBase<TerrainModificationFlusher>
  {
    private Queue<Tuple<float, Entity>> m_awaitingToFudgeFall;

    void Awake()
    {
      m_awaitingToFudgeFall = new Queue<Tuple<float, Entity>>();
    }

    void LateUpdate()
    {
      // Every entry gets the same delay, so the queue stays in due-time order and stopping at the
      // first entry not yet due is enough.
      while (m_awaitingToFudgeFall.Count > 0 && m_awaitingToFudgeFall.Peek().first < YTime.UnpausedReal)
        WuSettleStaticEntity.Fire(m_awaitingToFudgeFall.Dequeue()._2);
    }

    internal void AddFudgeFall(Entity entity)
    {
      if (!CGameModeManager.Instance.HasPlayerCharacterForm())
        return;
      m_awaitingToFudgeFall.Enqueue(new Tuple<float, Entity>(YTime.UnpausedReal + 0.1f, entity));
    }
  }
}
