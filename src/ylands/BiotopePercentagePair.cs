namespace ylands
{
    // Pairs a biotope with its percentage. Used to indicate which biotopes and how much are generated in a certain type
    // Used in BiotopeRule
    [DataVersion(0)]
    public class BiotopePercentagePair
    {
        public enum EConectivity {
            OnePiece, BigPieces, SmallPieces,
            TinyPieces
        }

        // Biotope
        [SerializeAsReference]
        [ReferenceEditor]
        public Biotope Biotope;

        // How percentage the biotope is
        public float Percentage = 1;

        // Conectivity between pieces of the same biotope
        public BiotopePercentagePair.EConectivity Conectivity = BiotopePercentagePair.EConectivity.BigPieces;

        /// <summary>
        /// TinyPieces exists only for biotopes. OnePiece returns int.MaxValue, so it has no
        /// practical size bound. Values outside the enum fall back to a minimum of 10.
        /// </summary>
        public static int GetConectivityMin(BiotopePercentagePair.EConectivity conectivity)
        {
            switch (conectivity)
            {
                case EConectivity.OnePiece:
                    return int.MaxValue;
                case EConectivity.BigPieces:
                    return 10;
                case EConectivity.SmallPieces:
                    return 5;
                case EConectivity.TinyPieces:
                    return 2;
            }

            return 10;
        }

        /// <summary>
        /// Values outside the enum fall back to a maximum of 10, which differs from
        /// BiomePercentagePair's fallback of 20.
        /// </summary>
        public static int GetConectivityMax(BiotopePercentagePair.EConectivity conectivity)
        {
            switch (conectivity)
            {
                case EConectivity.OnePiece:
                    return int.MaxValue;
                case EConectivity.BigPieces:
                    return 20;
                case EConectivity.SmallPieces:
                    return 10;
                case EConectivity.TinyPieces:
                    return 5;
            }

            return 10;
        }
    }
}
