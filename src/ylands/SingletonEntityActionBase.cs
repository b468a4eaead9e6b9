/*
 * Base for entity-targeted actions that expose their registered instance as a static, typed
 * singleton.
 */
namespace ylands
{
    public class SingletonEntityActionBase<T> : YAction where T : SingletonEntityActionBase<T>
    {
        static public T Instance { get; private set; }

        public SingletonEntityActionBase( )
        {
        }

        public override ActionTargetFlags AllowedTargets => ActionTargetFlags.ENTITY;

        public override void OnAfterRegister()
        {
            // A later registration of T replaces any earlier instance.
            Instance = (T)this;
        }
    }
}
