/*
 * Holds two values of any types as public fields A and B.
 */
namespace Talrenix.Communications
{
    public struct Pair<X, Y>
    {
        public X A;
        public Y B;

        public Pair(X x, Y y)
        {
            this.A = x;
            this.B = y;
        }
    }
}
