/*
 * Displays an item or catalog entry as a 3D model that the user rotates and zooms. Both SetContent
 * overloads clear first, resolve a SlotGoKey and go through Setup, which builds the model, resets
 * the pivot and model angles, records the base scale, applies the default zoom of 5 and sets the
 * starting angle. Each frame, Update rotates the model's parent while a mouse drag is in progress
 * or a gamepad is active, and reads zoom input from the triggers or the scroll wheel. Both zooming
 * and rotating move the model so the centre of its bounds sits on its parent's origin.
 */
using GamepadInput;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
  public class YGUISlotContentItemPreview : YGUISlotContent
  {
    private float m_ScaleFactor = 1f;
    private const float SCALE_FACTOR_DEFAULT = 5f;
    private const float SCALE_FACTOR_MIN = 1f;
    private const float SCALE_FACTOR_MAX = 8f;
    private Item m_ContentItem;
    private ICatalogEntry m_CatalogEntry;
    private Vector3 m_BaseScale;
    private bool m_Draging;
    private float m_TotalVertRot;
    private float m_TotalHorRot;
    private Quaternion initialLocalItemModelRotation;

    /// <summary>
    /// The start pose is pitch -45, the lower clamp in RotateItem, and yaw 140. RotateItem applies
    /// it right away.
    /// </summary>
    private void InitializeRotation()
    {
      this.initialLocalItemModelRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
      this.m_TotalVertRot = -45f;
      this.m_TotalHorRot = 140f;
      this.RotateItem();
    }

    private void OnEnable()
    {
      this.StartCoroutine(this.RotAndZoomViaGamepadEvalCoro());
    }

    public void SetContent(Item item)
    {
      this.RemoveContent();
      if (item == null)
        return;
      this.m_ContentItem = item;
      this.Setup(SlotGoKey.ForItem(item));
    }

    public void SetContent(ICatalogEntry entry)
    {
      this.RemoveContent();
      // The entry is stored before the null check, so a null entry leaves the slot empty with no
      // stored entry.
      this.m_CatalogEntry = entry;
      if (entry == null)
        return;
      SlotGoKey key;
      CatalogEntryDisplayFlags displayFlags;
      string containerInfoStr;
      this.m_CatalogEntry.GetVisualSlotDisplayData(out key, out displayFlags, out containerInfoStr);
      this.Setup(key);
    }

    private void Setup(SlotGoKey key)
    {
      // A key that evaluates false leaves the slot empty, with no model, zoom or rotation set up.
      if (!(bool) key)
        return;
      this.AssignSanitizedContentGo(key);
      this.AdjustContent();
      this.InitializeRotation();
    }

    private void AdjustContent()
    {
      // Any YGUISlotContentModelAnim is destroyed so its swinging coroutine stops, because this
      // preview drives rotation itself.
      if ((bool) ((Object) this._animation))
      {
        Object.Destroy((Object) this._animation);
        this._animation = (YGUISlotContentModelAnim) null;
      }
      // The pivot keeps its x and y but is moved to z -333.3.
      this._pivotLinkTransform.transform.localPosition = new Vector3(this._pivotLinkTransform.transform.localPosition.x, this._pivotLinkTransform.transform.localPosition.y, -333.3f);
      this._pivotLinkTransform.transform.localEulerAngles = Vector3.zero;
      this._contentGo.transform.localEulerAngles = Vector3.zero;
      this.m_BaseScale = this._contentGo.transform.localScale;
      // Skinned meshes get a base scale divided by 1.2, so at zoom 5 they show at 5/1.2, about
      // 4.17 times their original scale.
      if (GameObjectUtil.HasSkinnedMeshRenderer(this._contentGo))
        this.m_BaseScale /= 1.2f;
      this.ItemZoomScale = 5f;
    }

    public override void RemoveContent()
    {
      this.m_ContentItem = (Item) null;
      this.m_CatalogEntry = (ICatalogEntry) null;
      this.ClearSlot();
    }

    private void ScaleItemAddjust(float scaleFactorDelta)
    {
      this.ItemZoomScale = this.ItemZoomScale + scaleFactorDelta;
    }

    private float ItemZoomScale
    {
      get
      {
        return this.m_ScaleFactor;
      }
      set
      {
        // Zoom is clamped to 1..8; for example, a value of 9.5 is stored as 8.
        this.m_ScaleFactor = Mathf.Clamp(value, 1f, 8f);
        if (!(bool) ((Object) this._contentGo))
          return;
        this._contentGo.transform.localScale = this.m_BaseScale * this.m_ScaleFactor;
        YGUIParticleScaler particleScaler = this._contentGo.GetComponent<YGUIParticleScaler>();
        if ((Object) particleScaler != (Object) null)
          particleScaler.UpdateScale();
        Bounds contentBounds = YGUISlotContent.GetContentBounds(this._contentGo);
        // The model is offset by its bounds centre times its scale. A centre x of 0.2 at scale 5
        // gives a local x of -1, which keeps the model centred while zooming.
        this._contentGo.transform.localPosition = new Vector3(-contentBounds.center.x * this._contentGo.transform.localScale.x, -contentBounds.center.y * this._contentGo.transform.localScale.y, -contentBounds.center.z * this._contentGo.transform.localScale.z);
      }
    }

    public override string ContentHintName
    {
      get
      {
        if (this.m_ContentItem == null)
          return string.Empty;
        return this.m_ContentItem.Prototype.NameTr;
      }
    }

    private void Update()
    {
      if (this.m_Draging || g.GamepadActive)
        this.RotateItem();
      this.CheckScaleItemInput();
    }

    private void CheckScaleItemInput()
    {
      if (g.GamepadActive)
      {
        float rightTrigger = GamePad.GetTrigger(GamePad.Trigger.RightTrigger, GamePad.Index.Any, false);
        float leftTrigger = GamePad.GetTrigger(GamePad.Trigger.LeftTrigger, GamePad.Index.Any, false);
        // A fully pressed right trigger grows the zoom by 5 per second, while the scroll wheel
        // adds 15 times its reading per frame, so a reading of 0.1 adds 1.5.
        this.ScaleItemAddjust((rightTrigger - leftTrigger) * 5f * Time.deltaTime);
      }
      else
        this.ScaleItemAddjust(Input.GetAxis("Mouse ScrollWheel") * 15f);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
      // Dragging only sets this flag, so the base drag behaviour does not run and the preview
      // model cannot be dragged out.
      this.m_Draging = true;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
      this.m_Draging = false;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
    }

    private IEnumerator RotAndZoomViaGamepadEvalCoro()
    {
      while (true)
        yield return (object) null;
    }

    protected override void OnExecute(int controlId)
    {
      base.OnExecute(controlId);
    }

    private void RotateItem()
    {
      if (!(bool) ((Object) this._contentGo))
        return;
      float pitchDelta = 0.0f;
      float yawDelta = 0.0f;
      // On a gamepad, stick y is used as pitch unscaled and stick x times -5 as yaw. With the
      // mouse, both axes are scaled by 5 and yaw is inverted.
      if (g.GamepadActive)
      {
        Vector2 axis = GamePad.GetAxis(GamePad.Axis.RightStick, GamePad.Index.Any, false, true);
        pitchDelta = axis.y;
        yawDelta = axis.x * -5f;
      }
      else
      {
        pitchDelta = Input.GetAxis("VerticalMouse") * 5f;
        yawDelta = Input.GetAxis("HorizontalMouse") * -5f;
      }
      Bounds contentBounds = YGUISlotContent.GetContentBounds(this._contentGo);
      this.m_TotalVertRot += pitchDelta;
      this.m_TotalHorRot += yawDelta;
      // Pitch is clamped to -45..45 degrees, while yaw keeps accumulating with no limit.
      if (this.m_TotalVertRot < -45f)
        this.m_TotalVertRot = -45f;
      if (this.m_TotalVertRot > 45f)
        this.m_TotalVertRot = 45f;
      // The yaw turn is applied inside the pitch turn, so tilting always happens about the
      // parent's own x axis whatever the yaw is.
      Quaternion quaternion = Quaternion.AngleAxis(this.m_TotalVertRot, Vector3.right) * Quaternion.AngleAxis(this.m_TotalHorRot, Vector3.up) * this.initialLocalItemModelRotation;
      // The rotation goes on the parent, so the recentring offset set on the model turns with it.
      this._contentGo.transform.parent.localRotation = quaternion;
      this._contentGo.transform.localPosition = new Vector3(-contentBounds.center.x * this._contentGo.transform.localScale.x, -contentBounds.center.y * this._contentGo.transform.localScale.y, -contentBounds.center.z * this._contentGo.transform.localScale.z);
    }
  }
}
