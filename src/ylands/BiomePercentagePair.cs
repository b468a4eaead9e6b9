namespace ylands
{
    // Pairs a biome with its percentage. Used to indicate which biomes and how much are generated in a certain type
    // Used in BiomeRule
    [DataVersion(0)]
    public class BiomePercentagePair
    {
        public enum EConectivity {
            OnePiece,
            BigPieces,
            SmallPieces
        }

        // Biome
        [SerializeAsReference]
        [ReferenceEditor]
        public Biome Biome;

        // How percentage the biome is
        public float Percentage = 1;

        // Conectivity between pieces of the same biome
        public BiomePercentagePair.EConectivity Conectivity;

        /// <summary>
        /// OnePiece returns int.MaxValue, so it has no practical size bound. Values outside the
        /// enum fall back to the BigPieces minimum of 10.
        /// </summary>
        public static int GetConectivityMin(BiomePercentagePair.EConectivity conectivity)
        {
            switch (conectivity)
            {
                case EConectivity.OnePiece:
                    return int.MaxValue;
                case EConectivity.BigPieces:
                    return 10;
                case EConectivity.SmallPieces:
                    return 5;
            }

            return 10;
        }

        /// <summary>
        /// Values outside the enum fall back to the BigPieces maximum of 20.
        /// </summary>
        public static int GetConectivityMax(BiomePercentagePair.EConectivity conectivity)
        {
            switch (conectivity)
            {
                case EConectivity.OnePiece:
                    return int.MaxValue;
                case EConectivity.BigPieces:
                    return 20;
                case EConectivity.SmallPieces:
                    return 10;
            }

            return 20;
        }
    }
}
