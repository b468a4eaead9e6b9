// Stand-in for the engine (UnityEngine.AsyncOperation): progress of a load that EngineLoop completes on a later frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action m_Complete;
        internal bool m_IsDone;
        float m_Progress;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } internal set { m_Progress = value; } }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            if (m_IsDone) return;
            if (m_Complete != null) m_Complete();
            m_IsDone = true;
            if (completed != null) completed(this);
        }
    }
}
