/*
 * Base designation that adds a new node of type T to each new entity through AddModuleUnchecked.
 */
namespace ylands {
    public abstract class TrivialNetworkNodeDesignation<T> : EntityEnergyNetworkNodeDesignation
    where T : EnergyNetworkNode, new() {
        protected TrivialNetworkNodeDesignation(){}
        public override void SetupInstance(Entity newObject) {
            newObject.AddModuleUnchecked(new T());
        }
    }
}
