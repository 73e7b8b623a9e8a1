/*
 * Pairs one glove with one capturable id, addressing a single pose state. Immutable, and prints
 * both parts for logging.
 */
namespace CytaZo
{
    public readonly struct ProfileGloveCapturable<T>
    {
        public readonly ProfileGlove Glove;
        public readonly T Capturable;
        public ProfileGloveCapturable(ProfileGlove glove, T capturable)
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
