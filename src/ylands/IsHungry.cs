namespace ylands
{
    /// <summary>
    /// A conditional node that checks if hunger of an entity is above a certain value.
    /// </summary>
    public class IsHungry : Leaf
    {
        public IsHungry(Animal animal): base(animal){}

        public override Behaviour.BehaviourState Update()
        {
            // The threshold is inclusive, so a hunger of exactly 50 counts as hungry.
            if (_animal.Hunger >= 50f)
            {
                return Behaviour.BehaviourState.SUCCESS;
            }
            return Behaviour.BehaviourState.FAILURE;
        }
    }
}
