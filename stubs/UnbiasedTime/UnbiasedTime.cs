// Stand-in for the UnbiasedTime plugin (UnbiasedTimeManager), not the plugin: where the plugin
// measures time that the device's clock can't skew, this gives the seconds the running game has
// measured, Unity's Time.time.
namespace UnbiasedTimeManager
{
    using UnityEngine;

    public class UnbiasedTime
    {
        public static UnbiasedTime Instance { get; } = new UnbiasedTime();

        public double timeInSeconds
        {
            get { return Time.time; }
        }
    }
}
