/*
 * Feeds per-object sway values to vegetation shaders through one MaterialPropertyBlock applied to
 * all the object's renderers. AllocateData creates the block and collects renderers once, from
 * CEntityScript when present, otherwise from every child renderer including inactive ones. Start
 * and OnAttachedToEntityObject then write the stiffness and frequency vector and a phase taken
 * from position, and apply the block to each renderer. The property IDs are cached statically
 * before the scene loads.
 */
using UnityEngine;

namespace ylands
{
    public class VegetationAnimation : EntityScriptAspect
    {
        [SerializeField] public float Frequency = 1.0f;
        [SerializeField] public float Stiffness = 1.0f;
        [SerializeField] public float LeafStiffness = 1.0f;
        [SerializeField] public float LeafFrequency = 1.0f;
        
        protected MaterialPropertyBlock _vegetationProperties;
        protected Renderer[] _renderers;
        
        static protected int kStiffnessAndFrequencyId;
        static protected int kObjectPhaseId;

        protected bool AllocateData()
        {
            // Returning false on later calls lets OnAttachedToEntityObject skip rewriting the
            // constants.
            if (_vegetationProperties != null)
                return false;

            _vegetationProperties = new MaterialPropertyBlock();

            CEntityScript ceScript = this.GetComponent<CEntityScript>();
            if (ceScript != null)
            {
                this._renderers = ceScript.Renderers;
            }
            else
            {
                this._renderers = this.GetComponentsInChildren<Renderer>(true);
            }

            return true;
        }

        protected void Start()
        {
            this.AllocateData();

            this.UpdateShaderConstants();

            this.OnPositionUpdated();

            this.CommitPropertyBlock();
        }

        public override void OnAttachedToEntityObject(Entity entity)
        {
            var allocated = this.AllocateData();
            if (allocated)
            {
                this.UpdateShaderConstants();
            }

            this.OnPositionUpdated();

            this.CommitPropertyBlock();
        }

        protected void CommitPropertyBlock()
        {
            for (int i=0; i<this._renderers.Length; ++i)
                _renderers[i].SetPropertyBlock(this._vegetationProperties);
        }

        protected void UpdateShaderConstants()
        {
            // Packed as stiffness, leaf stiffness scaled by 0.1, frequency, leaf frequency.
            var stiffnessAndFrequency = new Vector4(Stiffness, LeafStiffness * 0.1f, Frequency, LeafFrequency);
            _vegetationProperties.SetVector(kStiffnessAndFrequencyId, stiffnessAndFrequency);
        }

        protected void OnPositionUpdated()
        {
            // The phase is the sum of the position's components, so (1, 2, 3) gives 6 and the
            // phase changes with placement.
            float objectPhase = Vector3.Dot(this.transform.position, Vector4.one);
            _vegetationProperties.SetFloat(kObjectPhaseId, objectPhase);
        }

        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void RuntimeInitialize()
        {
            kStiffnessAndFrequencyId = Shader.PropertyToID("_StiffnessAndFrequency");
            kObjectPhaseId = Shader.PropertyToID("_ObjectPhase");
        }
    }
}
