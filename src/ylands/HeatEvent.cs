/*
 * Notice of a heat source change for reactors. Source is fixed at construction, and Type and
 * Intensity are set afterwards.
 */
namespace ylands {

    public class HeatEvent {
        public const string NAME = "_int.heatchange";

        public HeatEventType Type;
        public int Intensity;
        public readonly HeatSourceModule Source;

        public HeatEvent(HeatSourceModule src) {
            Source = src;
        }
    }

}
