namespace ylands
{
    /// <summary>
    /// A conditional node for whether an animal is in danger; it always fails.
    /// </summary>
    public class IsInDanger : Leaf
    {
        public IsInDanger(Animal animal) : base(animal){}

        public override Behaviour.BehaviourState Update()
        {
            // Constant FAILURE, so an Inverter over this always succeeds.
            return Behaviour.BehaviourState.FAILURE;
        }
    }
}
