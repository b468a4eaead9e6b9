/*
 * Extension helpers that answer mount questions from either side. A player's mount is its Anchor
 * cast to MountModule, and an animal's rider is read from its MountModule. IsMounted,
 * GetMountedAnimal and GetMountedPlayer build on these two lookups, and IsMountable checks the
 * prototype's facet. CanDismount combines the mounted check, wall raycasts and a standstill test.
 */
namespace ylands {
    using UnityEngine;
    using ylands.mp;

    public static class MountExts {
        public static MountModule
        GetMount( this Player player ) {
            // Any other kind of anchor, or none, casts to null, so the player counts as not
            // mounted.
            return player.Anchor as MountModule;
        }

        public static bool
        IsMounted( this Player player ) {
            return GetMount( player ) != null;
        }

        public static bool
        IsMounted( this Animal animal ) {
            return GetMountedPlayer( animal ) != null;
        }

        public static Animal
        GetMountedAnimal( this Player player ) {
            var mount = player.GetMount();
            return mount != null ? mount.Animal: null;
        }

        public static Player
        GetMountedPlayer( this Animal animal ) {
            var mount = animal.GetModule<MountModule>();
            return mount != null ? mount.Rider: null;
        }

        public static bool
        IsMountable( this Entity entity ) {
            return entity.Prototype.GetFacet<MountModule.Facet>() != null;
        }

        public static bool
        CanDismount( this Player player ) {
            if( !player.IsMounted() )
                return false;

            // You may not dismount while riding along a vertical wall or
            // edge. (Raycasts naively determine the wall.)
            var mountedAnimal = player.GetMountedAnimal();
            // The probe is asymmetric: terrain or a building within 0.7 m to the player's right,
            // or within 0.5 m to the left, blocks dismounting.
            var playerRadius = 0.7f;
            var minRadius = 0.5f;
            if(Physics.Raycast(player.Transform.position, player.Transform.right, playerRadius, g.Constant.LayerTerrainOrBuildingMask)
                || Physics.Raycast(player.Transform.position, -player.Transform.right, minRadius, g.Constant.LayerTerrainOrBuildingMask))
                return false;

            var mount = mountedAnimal.GetModule <MountModule>();
            // Horizontal velocity must be exactly zero, so an x of 0.01 still returns false.
            // Vertical velocity is not checked.
            if( mount != null && mount.Motion.Type == MountMotionType.GROUNDED && mount.Motion.Velocity.x == 0 && mount.Motion.Velocity.z == 0 )
                return true;

            return false;
        }
    }
}
