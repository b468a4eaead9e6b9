/*
 * Entity module that acts as a heat source in the world's heat simulation; it registers when its
 * game object is attached and unregisters when it is removed. It keeps a single reusable HeatEvent
 * whose intensity follows Temperature. Reactors added through AddReactor get a created event at
 * once. On removal every listed reactor gets a destroyed event, and then the list is cleared.
 * Temperature starts from the facet's value and is persisted as one int.
 */
using System.Collections.Generic;
using ylands.persistence;

namespace ylands
{
  public class HeatSourceModule : PermanentModuleBase
  {
    private const int BinaryFormatVersion = 0;
    private int _temperature;
    private HeatEvent _event;
    /// <summary>
    /// Each reactor appears at most once; AddReactor logs an error and skips duplicates.
    /// </summary>
    public List<HeatReactorModule> _reactors = new List<HeatReactorModule>();

    public HeatSourceFacet Model { get; private set; }

    public int Temperature
    {
      get { return this._temperature; }
      // Keeps the shared event's intensity in step with the temperature; reactors are not notified
      // here.
      set
      {
        this._temperature = value;
        this._event.Intensity = value;
      }
    }

    public HeatSourceModule() { this._event = new HeatEvent(this); }

    public override void OnGoAttached()
    {
      World._heatSimulation.AddHeatSource(this);
    }

    public override void OnGoRemoved()
    {
      World._heatSimulation.RemoveHeatSource(this);
      // Broadcast happens before Clear so the reactors still listed receive the destroyed event.
      this.BroadcastEvent(HeatEventType.HEAT_SOURCE_DESTROYED);
      this._reactors.Clear();
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset)
    {
      this._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
      this.Model = parent.Prototype.GetFacet<HeatSourceFacet>();
      // Goes through the property so the event intensity is set as well.
      this.Temperature = this.Model.Temperature;
    }

    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
    {
      this.Temperature = s.ReadInt();
    }

    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
    {
      s.Write(this.Temperature);
      this.RemoveModuleIfObsolete<HeatSourceFacet>(0);
    }

    public void AddReactor(HeatReactorModule ne)
    {
      if (this._reactors.IndexOf(ne) == -1)
      {
        this._reactors.Add(ne);
        this._event.Type = HeatEventType.HEAT_SOURCE_CREATED;
        ne.UpdateHeat(this._event);
      }
      else
        UnityEngine.Debug.LogError((object) ("duplicate receiver add " + (object) ne + " to " + (object) this));
    }

    public void RemoveReactor(HeatReactorModule ne)
    {
      if (!this._reactors.Remove(ne))
        UnityEngine.Debug.LogError((object) ("invalid receiver remove " + (object) ne + " from " + (object) this));
    }

    private void BroadcastEvent(HeatEventType type)
    {
      this._event.Type = type;
      for (int index = 0; index < this._reactors.Count; ++index)
        this._reactors[index].UpdateHeat(this._event);
    }
  }
}
