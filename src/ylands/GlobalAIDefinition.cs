using ylands.persistence;

namespace ylands
{

    /// <summary>
    /// Game-wide predator attack and reproduction tuning, edited in groups.
    /// </summary>
    [DataVersion(0)]
    public class GlobalAIDefinition : DataDefinition
    {
        [Editor(Group = "Predators")]
        public float PredatorFirstNightAttackChance;
        [Editor(Group = "Predators")]
        public float PredatorAttackStartTime = 2;     // in hours
        [Editor(Group = "Predators")]
        public float PredatorMinAttackChance = 50;    // in percentage
        [Editor(Group = "Predators")]
        public float PredatorMaxAttackChance = 95;    // in percentage
        [Editor(Group = "Predators")]
        public float PredatorAttackChanceIncreaseIfNoAttack = 30;    // used to increase chance when in the last day there was no attack
        [Editor(Group = "Predators")]
        public int PredatorAttackersMinCount = 1;   // number of predators to send to attack if attack chance is at minimum
        [Editor(Group = "Predators")]
        public int PredatorAttackersMaxCount = 3;   // number of predators to send to attack if attack chance is at maximum
        [Editor(Group = "Reproduction")]
        public float ReproductionTime = 1;    // in days
        
        public override DataDefinitionType Type { get { return DataDefinitionType.GLOBAL_AI_DEFINITION; } }

    }
}
