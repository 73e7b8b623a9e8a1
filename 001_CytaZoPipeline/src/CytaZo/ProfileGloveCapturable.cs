/*
 * Immutable pairing of a profile glove with one value of any type T, so the two travel as one
 * value and print together.
 */
namespace CytaZo
{
    public readonly struct ProfileGloveCapturable<T>
    {
        public readonly Pipeline.ProfileGlove Glove;
        public readonly T Capturable;

        public ProfileGloveCapturable(Pipeline.ProfileGlove glove, T capturable)
        {
            Glove = glove;
            Capturable = capturable;
        }

        public override string ToString()
        {
            return $"ProfileGloveCapturable({Glove}-{Capturable})";
        }
    }
}
