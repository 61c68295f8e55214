/*
 * Elapsed frame time in seconds. The implicit float conversion yields seconds, and Milliseconds is
 * scaled by 1000, so 0.016 becomes 16.
 */
namespace Akytos
{
    public struct Timestep
    {
        public float Seconds { get; }
        public float Milliseconds => Seconds * 1000;

        public static implicit operator float(Timestep t)
        {
            return t.Seconds;
        }

        internal Timestep(float time)
        {
            Seconds = time;
        }
    }
}
