/*
 * Adapts the editor's terraformer to the ITerraformerInstigator interface for
 * UltraTerraformingContext and the batch generator; TerraformingTool updates FirstTick and
 * TerraformingBatchTime on it during each input tick.
 */
namespace ylands.scripts
{
    public class EditorTerraformerInstigator : ITerraformerInstigator
    {
        public EditorTerraformerInstigator(EditorUltraTerraformer editorTerraformer)
        {
            this.m_terraformer = editorTerraformer;
        }

        public TransientPlayerId TransientPlayerId
        {
            // Builds a new id of 0 on every read.
            get { return new TransientPlayerId(0); }
        }

        public IUltraTerraformer Terraformer
        {
            get { return this.m_terraformer; }
        }

        private EditorUltraTerraformer m_terraformer;

        bool m_firstTick;
        public bool FirstTick
        {
            get { return this.m_firstTick; }
            set { this.m_firstTick = value; }
        }

        private float m_terraformingBatchTime;
        public float TerraformingBatchTime
        {
            get { return this.m_terraformingBatchTime; }
            set { this.m_terraformingBatchTime = value; }
        }
    }
}
