/*
 * Static helpers that turn items or item prototypes into world entities, pick ground positions
 * near a point by raycasting, and orient item models to the ground they land on. They also merge
 * dropped loot into nearby stacks and answer inventory, equipment-slot, durability, size and
 * grid-outline questions. The usual drop path is SpawnItemDropSnapped, which calls TryMergeLoot,
 * then GetCloseDropPosition, then GetTransformRelativeRenderBounds, then SnapToSurface, and
 * finally DropItemEntity. Most helpers read the global ylands.g state (database, constants,
 * language manager) and UnityEngine.Random, so positions and orientations differ between calls
 * with the same input.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class ItemUtils
{
    /// <summary>
    /// Prototype ID that IsProbablyItem compares against an entity prototype's m_Id to recognise
    /// generic loot entities.
    /// </summary>
    public const int GENERIC_LOOT_ENTITY_PROTOTYPE_ID = 2;

    /// <summary>
    /// Upper bound of the drop radius that GetSnappedDropPosition passes to GetDropPosition; the
    /// radius actually used is a random fraction of it.
    /// </summary>
    private const float MAX_DROP_DISTANCE = 1f;


    public static ylands.Entity PlaceItemEntity(ylands.Item item, Quaternion rotation, Vector3 position)
    {
        // Spawns right away with a plain SpawnJob and no activation flags, unlike DropItemEntity,
        // which always adds Spawner.
        return DoPlaceItemEntity(ylands.EntityUtility.CreateItemWorldRep(item, position, rotation));
    }


    public static ylands.Entity PlaceItemEntity(ylands.ItemPrototype proto, ylands.EntityVariantDescriptor variant, int count, Quaternion rotation, Vector3 position)
    {
        return DoPlaceItemEntity(ylands.EntityUtility.CreateItemWorldRep(proto, variant, count, position, rotation));
    }


    /// <summary>
    /// Returns true for an equipped item with optInventoryIndex left at -1; only an inventory match
    /// sets the index, to its first matching slot.
    /// </summary>
    public static bool IsPlayerItem(ylands.Item item, ylands.Player player, out int optInventoryIndex)
    {
        optInventoryIndex = -1;
        ylands.EquipmentSlot slot = item.Prototype.EquipSlot;
        // Items whose prototype has no equipment slot (INVALID) skip the equipped check and are
        // only searched in the inventory.
        if (slot != ylands.EquipmentSlot.INVALID && item == player.GetEquippedItem(slot))
        {
            return true;
        }

        for (int i = 0; i < player.Inventory.Slots.Length; ++i)
        {
            if (player.Inventory.Slots[i] == item)
            {
                optInventoryIndex = i;
                return true;
            }
        }

        return false;
    }


    public static ylands.Item SanitizePlacedItem(ylands.Item item)
    {
        // Any set bit of Mask_CatalogObject triggers the replacement; otherwise the same instance
        // is returned unchanged.
        if ((item.Flags & ylands.ItemFlags.Mask_CatalogObject) != 0)
        {
            item = CreateCatalogItemInstance(item);
        }

        return item;
    }


    ///<summary>
    ///Clone an item instance from the catalog. After a user-made item is placed in the world, it no longer is usable anywhere and must be replaced with a clean instance;
    ///also, certain variants cannot be used in player inventories (eg. those with BlockDigging) and any item that receives an entity variant has to be replaced with a clean one, too
    ///</summary>
    public static ylands.Item CreateCatalogItemInstance(ylands.Item item)
    {
        // Reads the variant of the item's existing entity so the new entity gets the same
        // prototype and variant, built at the origin with no rotation.
        ylands.EntityVariantDescriptor variant = ylands.EntityUtility.GetVariantDescriptor(item.Entity);
        ylands.Entity variantEntityInstance = ylands.EntityUtility.CreateVariant(item.Entity.Prototype, variant, Vector3.zero, Quaternion.identity);
        ylands.Item cleanInstance = variantEntityInstance.GetModule<ylands.Item>();

        // Only the count is carried over, assigned to _count directly rather than through Count;
        // nothing else is copied from the old item.
        cleanInstance._count = item.Count;

        return cleanInstance;
    }


    ///<summary>
    ///Creates an independent instance of a catalog item.
    ///</summary>
    public static ylands.Item CreateItemInstance(ylands.gui.EditorCatalogEntry itemEntry, int count)
    {
        ylands.EntityVariantId variantId = new ylands.EntityVariantId(itemEntry.Prototype.GetID(), itemEntry.Variant);
        // Loads the database's shared variant instance and then clones it through
        // CreateCatalogItemInstance, so the caller gets its own instance.
        ylands.Item item = ylands.g.DB.GetItemVariantInstance(variantId);
        ylands.Item instanceItem = CreateCatalogItemInstance(item);

        // Clamps count to 0..MaxStackCount: with a maximum of 99, a request of 250 becomes 99 and
        // one of -3 becomes 0.
        count = Mathf.Max(0, count);
        count = Mathf.Min(count, instanceItem.Prototype.MaxStackCount);
        instanceItem._count = count;
        return instanceItem;
    }


    public static ylands.Entity DropItemEntity(ylands.ItemPrototype proto, ylands.EntityVariantDescriptor variant, int count, Quaternion rot, Vector3 pos, bool immediate, ylands.EntityActivationFlags flags)
    {
        var itemEntity = ylands.EntityUtility.CreateItemWorldRep(proto, variant, count, pos, rot);
        // The caller's flags are OR-ed with Spawner through ushort casts, so Spawner is always set
        // whatever flags are passed.
        ylands.g.SpawnStaticEntity(new ylands.SpawnJob(itemEntity)
        {
            Flags = (ylands.EntityActivationFlags)((ushort)flags | (ushort)ylands.EntityActivationFlags.Spawner)
        }, immediate);
        return itemEntity;
    }


    public static ylands.Entity DropItemEntity(ylands.Item item, Quaternion rot, Vector3 pos, bool immediate, ylands.EntityActivationFlags flags)
    {
        var itemEntity = ylands.EntityUtility.CreateItemWorldRep(item, pos, rot);
        // Same spawn as the prototype overload; only the way the world entity is built from the
        // item differs.
        ylands.g.SpawnStaticEntity(new ylands.SpawnJob(itemEntity)
        {
            Flags = (ylands.EntityActivationFlags)((ushort)flags | (ushort)ylands.EntityActivationFlags.Spawner)
        }, immediate);
        return itemEntity;
    }


    private static ylands.Entity DoPlaceItemEntity(ylands.Entity itemEntity)
    {
        ylands.g.SpawnStaticEntity(new ylands.SpawnJob(itemEntity), true);
        return itemEntity;
    }


    /// <summary>
    /// Orientation stays identity if no Renderer is found in the item's first world prefab.
    /// </summary>
    public static void GetSnappedDropPosition(ylands.Player player, ylands.ItemPrototype proto, out Vector3 position, out Quaternion orientation)
    {
        orientation = Quaternion.identity;
        RaycastHit hit;
        // The return value is not checked; when no ground is hit, position stays at the player's
        // position.
        GetDropPosition(out position, player.Transform, out hit, MAX_DROP_DISTANCE);

        GameObject itemModel = proto.EntityPrototype.WorldPrefabs[0].Prefab;
        Bounds renderBounds;
        Vector3 extents;
        if (GetTransformRelativeRenderBounds(itemModel, out renderBounds, out extents))
        {
            // The hit normal from the drop raycast decides which face of the model rests on the
            // ground.
            SnapToSurface(renderBounds, extents, hit.normal, ref position, out orientation);
        }
    }


    public static void ExecuteItemContactEffect(ylands.Entity itemEntity, ylands.ItemPrototype representedItem, Vector3 position)
    {
        // The kit is chosen by the pair (item art category, terrain art category at the position).
        var terrainArt = TerrainUtil.GetArtCategoryAt(itemEntity.World.Engine, position);
        var kitsStore = ylands.g.DB.ArtPresets.ItemPlaceArt;
        var artKit = kitsStore.Get(representedItem.ArtCategory, terrainArt);
        if (artKit != null)
        {
            // Sound and particles are both played locally at the contact position; a missing kit
            // only logs the pair and plays nothing.
            ylands.ArtKit.SoundLocal(artKit.AudioEffectPoint, position, itemEntity);
            ylands.ArtKit.ParticlesLocal(artKit.ParticlesEffectPoint, position, itemEntity.Script);
        }
        else
        {
            CDebug.Log("Kit is missing for tuple " + representedItem.ArtCategory + " " + terrainArt);
        }
    }


    public static void AddPlayerItemsOrSpawnThem(ylands.Player player, IEnumerable<ylands.ItemCountPair> items, ylands.InventoryChangeCause cause)
    {
        // An explicit enumerator is used so the dropping loop below can resume from the exact item
        // that did not fit.
        IEnumerator<ylands.ItemCountPair> itemsEnumerator = items.GetEnumerator();
        bool cannotAddItems = false;
        while (itemsEnumerator.MoveNext())
        {
            ylands.ItemCountPair toAdd = itemsEnumerator.Current;
            // Items are added in order until the first one that lacks space; from there on, that
            // item and every later one are dropped, even ones that would fit.
            if (player.Inventory.HasSpaceFor(toAdd.Item, toAdd.Count, false))
            {
                player.AddItem(toAdd.Item, toAdd.Count, cause, false);
            }
            else
            {
                cannotAddItems = true;
                break;
            }
        }

        if (!cannotAddItems)
        {
            return;
        }

        // A do-while is needed because Current still holds the item that failed to fit, and it
        // must be dropped before MoveNext advances.
        do
        {
            ylands.ItemCountPair item = itemsEnumerator.Current;
            Vector3 dropPosition;
            Quaternion itemOrientation;

            GetSnappedDropPosition(player, item.Item, out dropPosition, out itemOrientation);
            // Each leftover gets its own random drop spot and spin, a random variant and Gravity
            // activation, and spawns immediately.
            DropItemEntity(item.Item, ylands.EntityVariantDescriptor.Random, item.Count, itemOrientation, dropPosition, true, ylands.EntityActivationFlags.Gravity);
        }
        while (itemsEnumerator.MoveNext());
    }


    /// <summary>
    /// Depth-first search: the object's own Renderer wins, then each child subtree in order, so the
    /// first Renderer found supplies the result.
    /// </summary>
    public static bool GetTransformRelativeRenderBounds(GameObject gameObject, out Bounds bounds, out Vector3 center)
    {
        bounds = default(Bounds);
        center = default(Vector3);
        Renderer renderer = gameObject.GetComponent<Renderer>();
        if (renderer != null)
        {
            // bounds are the renderer's world-space bounds, and center is the transform position
            // of the object that owns the Renderer, which need not be the root passed in.
            bounds = renderer.bounds;
            center = gameObject.transform.position;
            return true;
        }

        foreach (Transform child in gameObject.transform)
        {
            if (GetTransformRelativeRenderBounds(child.gameObject, out bounds, out center))
            {
                return true;
            }
        }

        // On failure both outputs stay at their defaults and callers keep their unsnapped position
        // and rotation.
        return false;
    }


    public static void SnapToSurface(this Bounds bounds, Vector3 transformBase, Vector3 surfaceNormal, ref Vector3 surfacePoint, out Quaternion rot)
    {
        rot = Quaternion.identity;
        // Picks the axis facing the largest face so the model lies on its broadest side; for size
        // (1, 0.2, 1) the areas are 0.2, 1 and 0.2, so y is chosen.
        Vector3 size = bounds.size;
        float s01 = (size[1] * size[2]);//z -> normal = x
        float s02 = (size[0] * size[2]);//z -> normal = y
        float s12 = (size[0] * size[1]);//y -> normal = z
        int normalMainSizeIdx = -1;
        // Ties fall through to the else branches: equal areas of the x and y faces lead to
        // comparing the z face, and if that is not larger, y is used.
        if (s01 > s02)
        {
            //x or z
            if (s01 > s12)
            {
                //x
                normalMainSizeIdx = 0;
            }
            else
            {
                //z
                normalMainSizeIdx = 2;
            }
        }
        else
        if (s12 > s02)
        {
            //z
            normalMainSizeIdx = 2;
        }
        else
        {
            //y
            normalMainSizeIdx = 1;
        }

        // Unit vector on the chosen local axis; it is the direction later turned onto the surface
        // normal.
        Vector3 newUp = Vector3.zero;
        newUp[normalMainSizeIdx] = 1;


        //obj root offset
        float rootPosOffset = transformBase[normalMainSizeIdx] - bounds.min[normalMainSizeIdx];
        // The distance from the bounds' lower face to the transform base along the chosen axis is
        // laid out along the surface normal.
        Vector3 newRootPointOffset = surfaceNormal * rootPosOffset;

        //	extra step as relative root position may be different on dif planes
        Vector3 extraOffset = Vector3.Project(newRootPointOffset, Vector3.up);
        // Only the vertical part of that offset moves the point, so the root is lifted or lowered
        // but never pushed sideways.
        surfacePoint += extraOffset;

        // Rotates the chosen axis onto the surface normal so the broad face lies flat on the
        // surface.
        rot = Quaternion.FromToRotation(newUp, surfaceNormal);

        //add rotation around the new surface normal as well
        rot = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), surfaceNormal) * rot;
    }


    //	fixes a problem with creating an object with light on its top that would be snapped inside the terrain
    public static void ElevateLightSourcesAboveTerrain(GameObject go, Vector3 origPos, out Vector3 elevatedPos)
    {
        elevatedPos = origPos;
        RaycastHit terrainHit = new RaycastHit();
        // Inactive lights are included, so lights that are switched off still count.
        foreach (var light in go.GetComponentsInChildren<Light>(true))
        {
            Vector3 lrelpos = light.transform.position - go.transform.position;
            // The ray starts 0.5 above where the light would be at the current elevated position
            // and reaches 2.0 down, so ground more than 1.5 below the light is not found.
            Vector3 lraystartpos = elevatedPos + lrelpos + (Vector3.up * 0.5f);
            int mask = ylands.g.Constant.LayerTerrainOrBuildingMask;
            if (RaycastUtility.RaycastFirstNotChildOf(lraystartpos, Vector3.down, 2.0f, mask, true, go.transform, ref terrainHit))
            {
                //	check that in this raycast the light is really under the terrain
                //	refer to the light height offset calculated in previous point and distance to ground from the light point
                float elevatedLightPos = elevatedPos.y + lrelpos.y;
                float groundPointOnLight = terrainHit.point.y;

                float possibleClippingDistance = elevatedLightPos - groundPointOnLight;
                // Lights less than 0.01 above the ground hit below them lift the whole position
                // until the light sits exactly 0.01 above it; a light 0.05 under the ground adds
                // 0.06.
                if (possibleClippingDistance < 0.01f)
                {
                    float distanceToAdd = 0.01f - possibleClippingDistance;
                    // Later lights are measured from the already raised position, so each light
                    // raises it only by what it still lacks and the raises do not simply add up.
                    elevatedPos.y += distanceToAdd;
                }
            }
        }
    }


    static public bool GetCloseDropPosition(float yfacing, ref Vector3 position, out Vector3 normal, float radius)
    {
        // Only terrain and building layers count as ground for drops.
        int mask = ylands.Constants.Instance.LayerTerrainMask | ylands.Constants.Instance.LayerBuildingsMask;

        // Try to drop the object on different points around the player,
        // with a spiral-like rotation
        Vector3 tpos = Vector3.zero;
        // A random point inside the unit circle supplies both a starting angle and a radius scale,
        // so repeated drops spread out.
        Vector2 initialPos = UnityEngine.Random.insideUnitCircle;
        // Acos of the x coordinate gives a start angle between 0 and 180 degrees.
        float initialAngle = Mathf.Rad2Deg * Mathf.Acos(initialPos.x);
        yfacing += 90;
        // The radius becomes the random point's distance from the center times the given radius,
        // so it lies between 0 and the given radius.
        radius = (initialPos * radius).magnitude;
        do
        {
            tpos.z = position.z + (radius) * Mathf.Sin((initialAngle + yfacing) * Mathf.Deg2Rad);
            tpos.y = position.y;
            tpos.x = position.x + (radius) * (-Mathf.Cos((initialAngle + yfacing) * Mathf.Deg2Rad));
            RaycastHit hit;
            // Each probe casts 10 units down from 5 above the candidate, finding ground up to 5
            // units above or below the original height.
            if (UnityEngine.Physics.Raycast(tpos + (Vector3.up * 5.0f), -Vector3.up, out hit, 10.0f, mask))
            {
                position = hit.point;
                normal = hit.normal;
                ylands.DebugUtil.DrawWireCross(position, 0.1f, Color.red, 10.0f);

                // position, passed by ref, becomes the ground point and normal the surface normal
                // of the first hit.
                return true;
            }

            // Steps of 25 degrees until 360: a start angle of 90 gives 11 probes (90 to 340), one
            // of 0 gives 15.
            initialAngle += 25;
        }
        while (initialAngle < 360);

        normal = new Vector3();
        // On failure position is left unchanged and normal is zero.
        Debug.LogError("unable to find valid drop position");
        return false;
    }


    /// <summary>
    /// Works like GetCloseDropPosition, but centers on the actor, takes the facing from its yaw,
    /// and returns the raycast hit instead of only the normal.
    /// </summary>
    static public bool GetDropPosition(out Vector3 position, Transform actorTransform, out RaycastHit hit, float droprad = 1.0f)
    {
        int mask = ylands.Constants.Instance.LayerTerrainMask | ylands.Constants.Instance.LayerBuildingsMask;

        position = actorTransform.position;
        Vector3 tpos = Vector3.zero;
        Vector2 initialPos = UnityEngine.Random.insideUnitCircle;
        float initialAngle = Mathf.Rad2Deg * Mathf.Acos(initialPos.x);
        droprad = (initialPos * droprad).magnitude;
        // Adding 90 to the yaw, together with the sine for z and the negated cosine for x, turns
        // the angle into a point around the actor relative to its facing.
        float yfacing = actorTransform.transform.eulerAngles.y + 90;
        do
        {
            tpos.z = position.z + (droprad) * Mathf.Sin((initialAngle + yfacing) * Mathf.Deg2Rad);
            tpos.y = position.y;
            tpos.x = position.x + (droprad) * (-Mathf.Cos((initialAngle + yfacing) * Mathf.Deg2Rad));
            if (UnityEngine.Physics.Raycast(tpos + Vector3.up * 5.0f, -Vector3.up, out hit, 10.0f, mask))
            {
                position = hit.point;
                ylands.DebugUtil.DrawWireCross(position, 0.1f, Color.red, 10.0f);

                return true;
            }

            initialAngle += 25;
        }
        while (initialAngle < 360);

        // On failure position remains the actor's position and hit holds whatever the last raycast
        // left in it.
        return false;
    }


    /// <summary>
    /// Link values for a hand item whose prototype sets none: the middle of the bottom of its visual
    /// bounds is moved to the hand, and it is scaled against the character's scale so it keeps its own
    /// size in a scaled hand. The rotation stays as given.
    /// </summary>
    public static void CountEquipVisualParameters(ylands.ItemPrototype proto, GameObject prefab, float characterScale, ref Vector3 translation, ref Vector3 eulers, ref Vector3 scale)
    {
        Bounds bounds = ylands.GameObjectUtil.GetVisualBounds(prefab);
        // The grip point is the bottom center of the visual bounds, measured from the prefab's
        // position.
        Vector3 grip = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z) - prefab.transform.position;
        scale = Vector3.one / characterScale;
        // With characterScale 2 and a grip of (0, -0.1, 0), translation is (0, 0.05, 0) and scale
        // is 0.5 on each axis; eulers is left as passed.
        translation = -grip / characterScale;
    }


    public static VectorI3 GetGridDimensions(GameObject itemObject)
    {
        UnityEngine.Bounds bounds = ylands.GameObjectUtil.GetBounds(itemObject, true);
        // Adding half a cell before the int cast rounds to the nearest cell count; with GridSize
        // 0.375, a size of 0.5 gives 1 cell and 0.6 gives 2.
        int sizeX = (int) ((bounds.size.x + GridSize / 2.0f) / GridSize);
        int sizeY = (int) ((bounds.size.y + GridSize / 2.0f) / GridSize);
        int sizeZ = (int) ((bounds.size.z + GridSize / 2.0f) / GridSize);

        //minimum size
        sizeX = Mathf.Max(sizeX, 1);
        // Very thin objects would round to 0 cells, so every axis gets at least one.
        sizeY = Mathf.Max(sizeY, 1);
        sizeZ = Mathf.Max(sizeZ, 1);

        return new VectorI3(sizeX, sizeY, sizeZ);
    }


    /// <summary>
    /// Creates lines around a single building material in grid size increments
    /// </summary>
    public static GameObject CreateLineOutlinesForGridItem(GameObject itemObject, Transform parent, Material material, Color color, float lineWidth)
    {
        float gs = GridSize;
        VectorI3 dimensions = GetGridDimensions(itemObject);
        // The outline follows the rounded grid box, not the exact bounds, so it may be a little
        // larger or smaller than the model.
        Vector3 dims = new Vector3((dimensions.x) * gs, (dimensions.y) * gs, (dimensions.z) * gs);
        GameObject linesGameObject = new GameObject("Outlines");
        Transform lineTransform = linesGameObject.transform;
        // Lines are pushed out by one line width on the sides they run along, so they sit just
        // outside the box.
        float extraLinesOffset = lineWidth;
        // For each of the dimensions.x + 1 cell boundaries along x, a full rectangle is drawn in
        // the y-z plane.
        for (int x = 0; x <= dimensions.x; x++)
        {
            ylands.GameObjectUtil.CreateLine(new Vector3(x * gs, -extraLinesOffset, -extraLinesOffset), new Vector3(x * gs, -extraLinesOffset, dims.z + extraLinesOffset), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(x * gs, -extraLinesOffset, dims.z + extraLinesOffset), new Vector3(x * gs, dims.y + extraLinesOffset, dims.z + extraLinesOffset), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(x * gs, dims.y + extraLinesOffset, dims.z + extraLinesOffset), new Vector3(x * gs, dims.y + extraLinesOffset, -extraLinesOffset), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(x * gs, dims.y + extraLinesOffset, -extraLinesOffset), new Vector3(x * gs, -extraLinesOffset, -extraLinesOffset), lineTransform, material, color, lineWidth);
        }

        // At each z boundary only the bottom and top lines across x are drawn here, because the x
        // rectangles already supply the edges at x = 0 and x = dims.x.
        for (int z = 0; z <= dimensions.z; z++)
        {
            ylands.GameObjectUtil.CreateLine(new Vector3(-extraLinesOffset, -extraLinesOffset, z * gs), new Vector3(dims.x + extraLinesOffset, -extraLinesOffset, z * gs), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(dims.x + extraLinesOffset, dims.y + extraLinesOffset, z * gs), new Vector3(-extraLinesOffset, dims.y + extraLinesOffset, z * gs), lineTransform, material, color, lineWidth);
            // Vertical side lines are drawn only at inner z boundaries; at the first and last
            // boundary they would repeat the end faces of the x rectangles.
            if (z > 0 && z < dimensions.z)
            {
                ylands.GameObjectUtil.CreateLine(new Vector3(dims.x + extraLinesOffset, -extraLinesOffset, z * gs), new Vector3(dims.x + extraLinesOffset, dims.y + extraLinesOffset, z * gs), lineTransform, material, color, lineWidth);
                ylands.GameObjectUtil.CreateLine(new Vector3(-extraLinesOffset, dims.y + extraLinesOffset, z * gs), new Vector3(-extraLinesOffset, -extraLinesOffset, z * gs), lineTransform, material, color, lineWidth);
            }
        }
        // Only inner y levels get horizontal rings; the bottom and top are already covered by the
        // loops above.
        for (int y = 1; y < dimensions.y; y++)
        {
            ylands.GameObjectUtil.CreateLine(new Vector3(-extraLinesOffset, y * gs, -extraLinesOffset), new Vector3(-extraLinesOffset, y * gs, dims.z + extraLinesOffset), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(-extraLinesOffset, y * gs, dims.z + extraLinesOffset), new Vector3(dims.x + extraLinesOffset, y * gs, dims.z + extraLinesOffset), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(dims.x + extraLinesOffset, y * gs, dims.z + extraLinesOffset), new Vector3(dims.x + extraLinesOffset, y * gs, -extraLinesOffset), lineTransform, material, color, lineWidth);
            ylands.GameObjectUtil.CreateLine(new Vector3(dims.x + extraLinesOffset, y * gs, -extraLinesOffset), new Vector3(-extraLinesOffset, y * gs, -extraLinesOffset), lineTransform, material, color, lineWidth);
        }
        lineTransform.parent = parent;
        // The local offset of (-dims.x, 0, -dims.z) puts the grid between -dims and 0 on x and z
        // in the parent's space.
        lineTransform.localPosition = new Vector3(-dims.x, 0.0f, -dims.z);
        return linesGameObject;
    }


    private static GameObject CreateMaterialFlagModel()
    {
        // Loads the prefab at a fixed asset path and instantiates a new copy on each call.
        GameObject materialFlagResource = (GameObject) GameObject.Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/Items/Resources/defaultBuildingMaterials"));
        materialFlagResource.name = "MaterialFlagModel";
        return materialFlagResource;
    }


    public static bool TryMergeLoot(ylands.ItemPrototype proto, int count, Vector3 mergeAreaCenter, float mergeAreaRadius)
    {
        // A zero or negative radius, or a prototype that does not stack, disables merging at once.
        if (mergeAreaRadius > 0 && proto.MaxStackCount > 1)
        {
            Collider[] collidersInArea = Physics.OverlapSphere(mergeAreaCenter, mergeAreaRadius, ylands.g.Constant.MaskAllStaticInteractive);
            for (int i = 0; i < collidersInArea.Length; ++i)
            {
                CEntityScript entityScript = collidersInArea[i].GetComponent<CEntityScript>();
                if (entityScript)
                {
                    ylands.Entity entity = entityScript.Entity;
                    ylands.Item colliderItem = entity.GetModule<ylands.Item>();

                    // A candidate must be the same prototype, pickable, and allow in-world
                    // stacking.
                    if (colliderItem != null && colliderItem.Prototype == proto && colliderItem.CanPickup && !colliderItem.RejectsInWorldStacking)
                    {
                        int stackSpaceTest = proto.MaxStackCount - colliderItem.Count;

                        // Only a stack with room for the whole count is used, never a split: with
                        // a maximum of 50, a stack of 45 and a count of 10 has 5 free and is
                        // skipped.
                        if (stackSpaceTest >= count)
                        {
                            // The first qualifying collider in the array receives the count
                            // through WuStackDrops.Fire and the search stops.
                            ylands.WuStackDrops.Fire(colliderItem, count);
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }


    public static bool TryMergeLoot(ylands.Item item, Vector3 mergeAreaCenter, float mergeAreaRadius)
    {
        return TryMergeLoot(item.Prototype, item.Count, mergeAreaCenter, mergeAreaRadius);
    }


    public static bool SpawnItemDropSnapped(ylands.ItemPrototype proto, int count, Vector3 dropAreaCenter, float dropAreaRadius, float dropAreaFacing, float dropMergeRadius = 0.0f)
    {
        // Dropping nothing counts as success so callers need no special case.
        if (count == 0)
        {
            return true;
        }

        // Only one stack per call is dropped; larger counts log an error and fail without spawning
        // anything.
        if (count > proto.MaxStackCount)
        {
            Debug.LogError("may only drop items by stacks " + proto.Name + "  " + count);
            return false;
        }

        if (TryMergeLoot(proto, count, dropAreaCenter, dropMergeRadius))
        {
            return true;
        }

        Vector3 normal;
        Quaternion itemOrientation = Quaternion.identity;

        // dropAreaCenter is a by-value parameter, so moving it to the ground point does not affect
        // the caller's vector.
        if (!GetCloseDropPosition(dropAreaFacing, ref dropAreaCenter, out normal, dropAreaRadius))
        {
            return false;
        }

        var itemModel = proto.EntityPrototype.WorldPrefabs[0].Prefab;
        Bounds renderBounds = new Bounds();
        Vector3 extents;

        if (GetTransformRelativeRenderBounds(itemModel, out renderBounds, out extents))
        {
            SnapToSurface(renderBounds, extents, normal, ref dropAreaCenter, out itemOrientation);
        }

        // Dropped with a random variant and Dynamic activation, to which DropItemEntity adds
        // Spawner.
        DropItemEntity(proto, ylands.EntityVariantDescriptor.Random, count, itemOrientation, dropAreaCenter, true, ylands.EntityActivationFlags.Dynamic);
        return true;
    }


    public static void SpawnDropListContents(ylands.ItemCountPair[] drops, int dropsValidEntries, Vector3 dropAreaCenter, Vector3 dropAreaPerimeterStart, float dropMergeRadius = 0.0f)
    {
        if (drops == null || dropsValidEntries == 0)
        {
            return;
        }

        // Integer division of 360 by the entry count gives whole-degree steps: 7 entries give 51
        // degrees, and more than 360 entries give 0, so every item uses the same direction.
        int partialDropParts = 360 / dropsValidEntries;
        Quaternion rotator = Quaternion.Euler(new Vector3(0, partialDropParts, 0));

        RaycastHit hit;
        for (int i = 0; i < dropsValidEntries; ++i)
        {
            ylands.ItemCountPair itemCount = drops[i];

            float offsetDistance = UnityEngine.Random.Range(0.05f, 0.2f);
            // Each item is placed 0.05 to 0.2 times the perimeter vector away from the center,
            // then the vector turns one step about the y axis for the next item.
            Vector3 itemSpawnPos = dropAreaCenter + (dropAreaPerimeterStart * offsetDistance);
            dropAreaPerimeterStart = rotator * dropAreaPerimeterStart;

            // An item merged into an existing stack spawns no entity of its own, but the direction
            // still advances.
            if (TryMergeLoot(itemCount.Item, itemCount.Count, itemSpawnPos, dropMergeRadius))
            {
                continue;
            }

            //	snap to surface
            if (Physics.Raycast(itemSpawnPos + (Vector3.up * 2.0f), -Vector3.up, out hit, 10.0f, ylands.g.Constant.LayerTerrainMask | ylands.g.Constant.LayerBuildingsMask))
            {
                var itemModel = itemCount.Item.EntityPrototype.WorldPrefabs[0].Prefab;
                //	initial rotation	
                itemModel.transform.position = Vector3.zero;
                Quaternion itemOrientation = Quaternion.identity;
                itemSpawnPos = hit.point;
                Bounds renderBounds = new Bounds();
                Vector3 extents;

                if (GetTransformRelativeRenderBounds(itemModel, out renderBounds, out extents))
                {
                    SnapToSurface(renderBounds, extents, hit.normal, ref itemSpawnPos, out itemOrientation);
                }

                ylands.Entity itemEntity = ylands.EntityUtility.CreateItemWorldRep(itemCount.Item, ylands.EntityVariantDescriptor.Random, itemCount.Count, itemSpawnPos, itemOrientation);

                // Spawned with Bounce as the only activation flag, without the Spawner flag that
                // DropItemEntity adds.
                ylands.g.SpawnStaticEntity(new ylands.SpawnJob(itemEntity)
                {
                    Flags = ylands.EntityActivationFlags.Bounce
                }, true);
            }
        }
    }


    public static bool IsRepresentingGameLogic(this ylands.Entity entity)
    {
        // True if the entity's own prototype or, failing that, the item prototype it carries has
        // the GameLogic tag.
        if (entity.Prototype.Class.Contains(ylands.KnownTags.GameLogic))
        {
            return true;
        }

        var prototype = GetItemPrototype(entity);
        if (prototype != null)
        {
            if (prototype.Class.Contains(ylands.KnownTags.GameLogic))
            {
                return true;
            }
        }

        return false;
    }


    public static ylands.ItemPrototype GetItemPrototype(ylands.Entity entity)
    {
        // An entity with an ItemPrototype facet reports that; a loot entity reports the item held
        // by its LootFacet; anything else gives null.
        var proto = entity.Prototype.GetFacet<ylands.ItemPrototype>();
        if (proto == null)
        {
            var lootInstance = entity.Prototype.GetFacet<ylands.LootFacet>();
            if (lootInstance != null)
            {
                return lootInstance.Loot.Item;
            }

            return null;
        }

        return proto;
    }


    public static ylands.Item GetYItemFromDummyLoot(ylands.Entity entity)
    {
        return entity.GetModule<ylands.Item>();
    }


    public static bool IsProbablyItem(ylands.Entity entity, ylands.ItemPrototype testedItem)
    {
        // Both tests must pass: the entity's prototype ID is the generic loot ID and its item
        // prototype matches.
        return entity.Prototype.ID.m_Id == GENERIC_LOOT_ENTITY_PROTOTYPE_ID && GetItemPrototype(entity) == testedItem;
    }


    public static bool IsClass(this ylands.Item item, ylands.Tag tag)
    {
        return item.Prototype.Class.Contains(tag);
    }


    public static bool IsClass(this ylands.ItemPrototype prot, ylands.Tag tag)
    {
        return prot.Class.Contains(tag);
    }


    public static string GetIconName(ylands.ItemPrototype prot)
    {
        // Built from the name of the first world prefab: a prefab named Axe gives Icon_Axe.png.
        return "Icon_" + prot.EntityPrototype.WorldPrefabs[0].Prefab.name + ".png";
    }


    static public string GetDurabilityDesc(float durabilty)
    {
        // Bands: above 0.8 pristine, above 0.35 used, above 0 worn, and 0 or below broken; exactly
        // 0.8 counts as used.
        if (durabilty > 0.8f)
        {
            return "<color=#54FF62>" + ylands.g.LangManager.GetTextValue("item.quality.pristine") + "</color>";
        }
        else if (durabilty > 0.35f)
        {
            return "<color=#ADFC00>" + ylands.g.LangManager.GetTextValue("item.quality.used") + "</color>";
        }
        else if (durabilty > 0f)
        {
            return "<color=#FFBB00>" + ylands.g.LangManager.GetTextValue("item.quality.worn") + "</color>";
        }

        return "<color=#FF0000>" + ylands.g.LangManager.GetTextValue("item.quality.broken") + "</color>";
    }


    static public string GetDurabilityDesc(ylands.Item item)
    {
        return GetDurabilityDesc(ylands.ItemExt.GetDurabilityInfo(item).Percentage);
    }


    static public bool ItemHasDurability(ylands.Item item)
    {
        // Only items that do not stack, are not infinite-use and whose action is not
        // YOpenMapAction have durability.
        return item.Prototype.MaxStackCount == 1 && item.InfiniteUse == false && !(item.Prototype.Action is YOpenMapAction);
    }


    public static float GridSize
    {
        get
        {
            // 0.375 is returned while the global constants are null, so grid math still works
            // before they exist.
            if (ylands.g.Constant == null)
            {
                return 0.375f;
            }

            return ylands.g.Constant.GridSize;
        }
    }


    public static bool IsBuildingMat(ylands.Item item)
    {
        return IsBuildingMat(item.Prototype);
    }


    public static bool IsBuildingMat(ylands.ItemPrototype item)
    {
        return item.Class.Contains(ylands.KnownTags.BuildingMaterials);
    }


    public static bool IsBuildingMat(ylands.EntityPrototype item)
    {
        return item.Class.Contains(ylands.KnownTags.BuildingMaterials);
    }


    public static int GetBuildingMatBlockCount(ylands.ItemPrototype item)
    {
        int blockCount = 0;
        // Counts the true cells of the prototype's grid collision data, ignoring empty ones.
        foreach (bool block in item.EntityPrototype.GridCollisions)
        {
            blockCount += block ? 1 : 0;
        }

        return blockCount;
    }


    public static string GetBuildingMatBlockSizeString(ylands.ItemPrototype item)
    {
        if (!IsBuildingMat(item))
        {
            return string.Empty;
        }

        int blockCount = GetBuildingMatBlockCount(item);
        // Sizes: 13 or more blocks is extra large, 9 to 12 large, 4 to 8 medium, and 3 or fewer,
        // including 0, small.
        if (blockCount > 12)
        {
            return ylands.LanguageManager.Instance.GetTextValue("general.itemSizeAbbrev.extraLarge");
        }
        else if (blockCount > 8)
        {
            return ylands.LanguageManager.Instance.GetTextValue("general.itemSizeAbbrev.large");
        }
        else if (blockCount > 3)
        {
            return ylands.LanguageManager.Instance.GetTextValue("general.itemSizeAbbrev.medium");
        }
        else
        {
            return ylands.LanguageManager.Instance.GetTextValue("general.itemSizeAbbrev.small");
        }
    }


    /// <summary>
    /// Each equipment slot and each GUI index appears once, so the lookups in both directions give
    /// matching answers.
    /// </summary>
    private static readonly List<KeyValuePair<ylands.EquipmentSlot, int>> EqGUIConversion = new List<KeyValuePair<ylands.EquipmentSlot, int>>
        {
            new KeyValuePair<ylands.EquipmentSlot, int>(ylands.EquipmentSlot.BACK, 4),
            new KeyValuePair<ylands.EquipmentSlot, int>(ylands.EquipmentSlot.BODY, 1),
            new KeyValuePair<ylands.EquipmentSlot, int>(ylands.EquipmentSlot.FEET, 2),
            new KeyValuePair<ylands.EquipmentSlot, int>(ylands.EquipmentSlot.LEGS, 3),
            new KeyValuePair<ylands.EquipmentSlot, int>(ylands.EquipmentSlot.HEAD, 0),
            new KeyValuePair<ylands.EquipmentSlot, int>(ylands.EquipmentSlot.ACCESSORY, 5)
        };


    public static int GUISlotIdxForEquipSlotType(ylands.EquipmentSlot slot)
    {
        // Linear search over the six pairs; slots with no entry return -1.
        foreach (var kvp in EqGUIConversion)
        {
            if (kvp.Key == slot)
            {
                return kvp.Value;
            }
        }

        return -1;
    }


    public static ylands.EquipmentSlot EquipSlotTypeforGUISlotIdx(int GUIIdx)
    {
        foreach (var kvp in EqGUIConversion)
        {
            if (kvp.Value == GUIIdx)
            {
                return kvp.Key;
            }
        }

        // GUI indices with no mapped slot return INVALID.
        return ylands.EquipmentSlot.INVALID;
    }


    public static int EquipSlotTypeIdxforGUISlotIdx(int GUIIdx)
    {
        foreach (var kvp in EqGUIConversion)
        {
            if (kvp.Value == GUIIdx)
            {
                // Returns the slot's enum value as an int, for example the value of HEAD for GUI
                // index 0, or -1 when unmapped.
                return (int) kvp.Key;
            }
        }

        return -1;
    }


    public static void FindHotbarReplacement(ylands.Item replace, out ylands.Item replacement, out int hotbarIndex)
    {
        replacement = null;
        hotbarIndex = -1;
        ylands.Player playerSlotCheck;
        if(replace != null)
        {
            // The item's storage is cast to Player, so the item is expected to be held by a
            // player.
            playerSlotCheck = (ylands.Player)replace.Entity.Storage;
            for(int i = 0; i < ylands.Player.HOTBAR_SLOT_COUNT; ++i)
            {
                // Finds the first hotbar slot holding this exact item; if none, no replacement is
                // searched and both outputs stay null and -1.
                if(replace == playerSlotCheck._hotbarSlots[i].Data)
                {
                    hotbarIndex = i;
                    break;
                }
            }

            //	if the replace has been deleted find a replacement for it in the inventory before it's overwritten
            if(hotbarIndex >= 0)
            {
                foreach(var item in playerSlotCheck.Inventory.Slots)
                {
                    // The replacement is the first other inventory stack of the same prototype.
                    if(item != null && item != replace && item.Prototype == replace.Prototype)
                    {
                        replacement = item;
                        break;
                    }
                }
            }
        }
    }


    public static void RemoveAndOptionallyTransfuseCountFromOther(ylands.Item item, int count)
    {
        //	just do the basic procedure where the item is mutable or unlimited or there are more items in the stack
        if (item.InfiniteUse || item.Prototype.IsMutable || item.Count > count)
        {
            // Infinite-use items, mutable prototypes, or stacks larger than the amount removed
            // just lose count; a stack of 5 losing 2 keeps 3.
            item.Count -= count;
            return;
        }

        //	try to find other items of this type so that stack info is not lost
        ylands.Item transfuseItem = null;
        foreach(var invItem in (item.Object.Storage as ylands.Player).Inventory.GetAllInstances(item.Prototype))
        {
            //	if the item in the inventory is not the currently	selected item inhand
            if(invItem.Count > 1 && invItem != item)
            {
                transfuseItem = invItem;
                break;
            }
        }

        if (transfuseItem != null)
        {
            // The item takes the other stack's count minus one and that stack is emptied: with an
            // item of 1 and another stack of 5, the item ends at 4 and the other at 0.
            item.Count = transfuseItem.Count - 1;
            transfuseItem.Count = 0;
        }
        else
        {
            // With no other stack found, the item's count goes to 0.
            item.Count = 0;
        }
    }


    // Recursively search for a child Transform
    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        // Each level checks its own direct children first, so a shallow match wins over a deeper
        // one under an earlier sibling; null is returned if nothing matches.
        var result = aParent.Find(aName);
        if (result != null)
            return result;
        foreach (Transform child in aParent)
        {
            result = child.FindDeepChild(aName);
            if (result != null)
                return result;
        }
        return null;
    }
}
