/*
 * Plain holder for three public doubles n, e and u; the parameterless constructor sets all three
 * to NaN.
 */
namespace AntennaAndReceiver
{
    public class DNEU
    {
        public double n, e, u;
        public DNEU(double N, double E, double U)
        {
            n = N; e = E; u = U;
        }
        public DNEU()
        {
            n = double.NaN;
            e = double.NaN;
            u = double.NaN;
        }
    }
}
