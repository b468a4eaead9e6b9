/*
 * Shows damage on a tree in two ways: a decal switched by the share of HP lost, and a slash mark
 * for each slashing hit by an actor. One static handler is registered on the entity while it is
 * visible, with this aspect as userdata. It routes incoming damage to AddSlashDecal and HP changes
 * to SynchronizeDamageIndicatorDecal. _handlerAttached tracks the registration, so becoming
 * invisible or detaching removes the handler only once.
 */
using UnityEngine;

namespace ylands
{
    public sealed class TreeDamageIndicatorAspect : EntityScriptAspect
    {
      private Entity _parent;
      /// <summary>
      /// True while the handler is registered on _parent; checked before each removal.
      /// </summary>
      private bool _handlerAttached;

      public Decal DamageIndicator;
      public int HitDecalPool;

      public override void OnAttachedToEntityObject(Entity entity)
      {
        _parent = entity;
      }

      public override void OnDetachedFromEntityObject()
      {
        if (_handlerAttached)
        {
          _parent.RemoveEventHandler(new EntityEventHandler(_eventHandler, this));
          _handlerAttached = false;

          if (!ReferenceEquals(DamageIndicator, null))
          {
            DamageIndicator.enabled = false;
          }
        }

        _parent = null;
      }

      public override void OnEntityBecameVisible()
      {
        SynchronizeDamageIndicatorDecal();

        // The decal is synced before subscribing, so a tree damaged while invisible shows its
        // current state at once.
        _parent.AddEventHandler(new EntityEventHandler(_eventHandler, this));
        _handlerAttached = true;
      }

      public override void OnEntityBecameInvisible()
      {
        if (_handlerAttached)
        {
          if (!DamageIndicator.IsNull())
          {
            DamageIndicator.enabled = false;
          }

          _parent.RemoveEventHandler(new EntityEventHandler(_eventHandler, this));
          _handlerAttached = false;
        }
      }

      private void SynchronizeDamageIndicatorDecal()
      {
        if (ReferenceEquals(DamageIndicator, null))
        {
          return;
        }

        // Share of HP lost. HP 80 of 100 gives 0.2 and hides the decal; HP 40 gives 0.6 and
        // material 0; HP 20 gives 0.8 and material 1.
        var hpRatio = 1f - (float) _parent.HP / _parent.MaxHP;

        if (hpRatio < 0.3f)
        {
          DamageIndicator.enabled = false;
        }
        else if (hpRatio < 0.7f)
        {
          DamageIndicator.enabled = true;
          DamageIndicator.SetMaterial(0);
        }
        else
        {
          DamageIndicator.enabled = true;
          DamageIndicator.SetMaterial(1);
        }
      }

      private void AddSlashDecal(Entity source)
      {
        var parent = transform;
        // The mark is parented to this transform's parent, which makes it a sibling of the model,
        // and copies the model's local scale and rotation.
        var markInstance = DecalManager.Instance.SpawnParentedDecal(this.HitDecalPool, parent.parent).transform;

        // Decal is spawned in black space due to different scale than its parent, so the scale needs to be copied.
        markInstance.localScale = parent.localScale;
        markInstance.localRotation = parent.localRotation;

        var localAxisX = Vector3.right;
        var localAxisY = Vector3.forward;
        var localAxisZ = Vector3.down;

        // Pushed 0.03 to 0.1 along the local Y axis, which here is Vector3.forward.
        markInstance.localPosition = parent.localPosition + localAxisY*Random.Range(0.03f, 0.1f);

        var decalPositionWorldSpace = markInstance.position;
        var hitPositionWorldSpace = source.Position + Vector3.up * 0.75f;
        // Takes the direction from the hit source, raised 0.75 above its position, to the decal,
        // in the mark's local space. Flattened on the Y plane, Atan2 turns it into the roll that
        // aims the slash.
        var localHitPosition = markInstance.InverseTransformDirection((decalPositionWorldSpace - hitPositionWorldSpace).normalized);

        var projectedOnPlane = Vector3.ProjectOnPlane(localHitPosition, localAxisY);
        var angleForMark = (Mathf.Atan2(projectedOnPlane.x, -projectedOnPlane.y));

        // Integer Random.Range excludes the upper bound, so the jitter is -10 to 9 degrees here,
        // r1 spans -15 to 14 and r2 spans -5 to 14.
        markInstance.localRotation *= Quaternion.AngleAxis(angleForMark * Mathf.Rad2Deg + Random.Range(-10, 10), localAxisY);

        var r1 = Random.Range(-15, 15);
        markInstance.localRotation *= Quaternion.AngleAxis(r1, localAxisZ); //z

        var r2 = Random.Range(-5, 15);
        markInstance.localRotation *= Quaternion.AngleAxis(r2, localAxisX);   //x
      }

      /// <summary>
      /// Because the delegate is static, the same instance is passed to AddEventHandler and
      /// RemoveEventHandler. It returns false for every event.
      /// </summary>
      private static readonly EntityEventHandlerDelegate _eventHandler = (evtName, evtData, userdata) =>
      {
        switch (evtName)
        {
          case EntityEvent.INCOMING_DAMAGE:
            var damageInstance = (DamageInstance) evtData;
            if (damageInstance.Cause == DamageCause.HIT_BY_ACTOR &&
                damageInstance.Type == DamageType.Slashing)
            {
              var scriptAspect = userdata as TreeDamageIndicatorAspect;
              scriptAspect.AddSlashDecal(damageInstance.Source);
            }
            break;
          case EntityEvent.PROPERTY_CHANGED:
            var changes = (WuEntityPropertyChange)evtData;
            if (changes.HasPropertyChanged((int)EntityProperties.HP))
            {
              var scriptAspect = userdata as TreeDamageIndicatorAspect;
              scriptAspect.SynchronizeDamageIndicatorDecal();
            }
            break;
        }
        return false;
      };
    }
}
