/*
 * A serializable time of day, given relative to sunrise or sunset plus an hour offset. GetHour
 * resolves it against a day's actual sunrise and sunset hours.
 */
using System;
using UnityEngine;

namespace ylands
{
    [Serializable]
    [DataVersion(0)]
    public class YSunRelativeTime
    {
        public enum SunPhase
        {
            Sunset,
            Sunrise
        }

        public YSunRelativeTime.SunPhase sunPhase;

        public float hourOffset;

        public YSunRelativeTime()
        {
        }

        public YSunRelativeTime(YSunRelativeTime.SunPhase sunPhase, float hourOffset = 0f)
        {
            this.sunPhase = sunPhase;
            this.hourOffset = hourOffset;
        }

        public YSunRelativeTime Clone()
        {
            return new YSunRelativeTime(this.sunPhase, this.hourOffset);
        }

        public float GetHour(float sunriseHour, float sunsetHour)
        {
            float hour;
            if (this.sunPhase == YSunRelativeTime.SunPhase.Sunrise)
            {
                hour = sunriseHour + this.hourOffset;
            }
            else
            {
                hour = sunsetHour + this.hourOffset;
            }
            // Adding 24 wraps small negatives: sunrise 5 with offset -7 gives 22. C# % keeps the
            // sign, so a sum below -24 stays negative, for example -30 gives -6.
            hour = (hour + 24f) % 24f;
            return hour;
        }
    }
}
