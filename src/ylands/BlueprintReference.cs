namespace ylands
{
    /// <summary>
    /// This struct represents a reference from a serialized Sim to a Blueprint
    /// </summary>
    public partial struct BlueprintReference : System.IEquatable<BlueprintReference>
    {
        /// <summary>
        /// The AssetID of the Blueprint needed to reference the actual blueprint
        /// </summary>
        public AssetID ID;


        public BlueprintReference(AssetID id)
        {
            ID = id;
        }


        /// <summary>
        /// Implicit conversions
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static implicit operator BlueprintReference(AssetID id)
        {
            // Lets an AssetID be passed wherever a BlueprintReference is expected, and back,
            // without wrapping.
            return new BlueprintReference(id);
        }
        public static implicit operator AssetID(BlueprintReference pr)
        {
            return pr.ID;
        }


        /// <summary>
        /// Implicitly gets the Blueprint being referenced
        /// </summary>
        /// <param name="pr"></param>
        /// <returns></returns>
        public static implicit operator Blueprint(BlueprintReference pr)
        {
            return pr.Blueprint;
        }


        /// <summary>
        /// Returns whether the Blueprint is valid
        /// </summary>
        public bool IsValid { get { return ID.IsValid; } }


        /// <summary>
        /// Gets the Blueprint
        /// </summary>
        public Blueprint Blueprint
        {
            // Each access looks the ID up in BlueprintCache again; the struct holds nothing but
            // the ID.
            get { return BlueprintCache.Get(ID).Blueprint; }
        }
        /// <summary>
        /// Gets the path to the blueprint
        /// </summary>
        public string Path
        {
            get { return BlueprintCache.Get(ID).Path; }
        }


        public override int GetHashCode()
        {
            // The hash uses only the ID, as Equals does, so equal references always hash alike.
            return (int)ID;
        }
        public override bool Equals(object obj)
        {
            // Anything that is not a BlueprintReference, including null, compares unequal.
            if (obj is BlueprintReference)
                return Equals((BlueprintReference)obj);

            return false;
        }
        public bool Equals(BlueprintReference other)
        {
            // Equality is by asset ID only; two references to the same blueprint are equal.
            return ID.Equals(other.ID);
        }


        public static bool operator ==(BlueprintReference a, BlueprintReference b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(BlueprintReference a, BlueprintReference b)
        {
            return !(a == b);
        }
    }
}
