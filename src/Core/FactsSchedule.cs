/*
 * Throttles fact rebuilds: callers poll IsDue, call Checked to push the next check one interval
 * ahead, and rebuild only when NeedsBuild sees a key that differs from the last one passed to
 * Building.
 */
namespace InfoPack.Core
{
    public sealed class FactsSchedule
    {
        private readonly float _intervalSeconds;
        private float _nextCheckAt;
        private FactsKey? _built;

        public FactsSchedule(float intervalSeconds) => _intervalSeconds = intervalSeconds;

        public bool IsDue(float now) => now >= _nextCheckAt;

        public void Checked(float now) => _nextCheckAt = now + _intervalSeconds;

        public bool NeedsBuild(FactsKey current) => _built != current;

        public void Building(FactsKey key) => _built = key;

        /// <summary>
        /// Forces an immediate check but keeps the built key, so an unchanged key still skips the
        /// rebuild.
        /// </summary>
        public void PageReloaded() => _nextCheckAt = 0f;

        public void SettingsChanged()
        {
            // Clearing the key makes NeedsBuild true for any key, even one equal to the previous
            // build.
            _built = null;
            _nextCheckAt = 0f;
        }
    }
}
