/*
 * Holds a point as three public doubles N, E and Z, with value equality, a readable text form and
 * a copying clone. GPSRawdataCollection.reWriteNEZ stores one as three consecutive doubles.
 */
namespace BaseObsData
{
    public class NEZ
    {
        public double N, E, Z;

        public NEZ(double n, double e, double z)
        {
            this.N = n;
            this.E = e;
            this.Z = z;
        }

        public NEZ()
        {
        }

        /// <summary>
        /// Uses exact == on each double, so 0.1 + 0.2 does not equal 0.3, and a NaN component makes
        /// an instance unequal even to itself.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is NEZ)
            {
                NEZ n = (NEZ)o;
                if (n.N == N && n.E == E && n.Z == Z)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return "(" + N + " ,"+ E + " ,"+ Z +")"; 
        }

        //克隆
        /// <summary>
        /// 克隆
        /// </summary>
        public object clone()
        {
            return new NEZ(N, E, Z); 
        }
    }
}
