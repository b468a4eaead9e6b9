/*
 * Gives each entity set up from this prototype its own SignPostModule.
 */
using Base;
using Base.Assets;
using UnityEngine;


namespace ylands
{
    public class SignPostFacet : EntityPrototypeFacet 
    {
        public SignPostFacet() {}

        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new SignPostModule());
        }
    }


}
