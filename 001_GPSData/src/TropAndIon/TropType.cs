/*
 * Selects a tropospheric model: Hopfield is 0 and Saatamoinen implicitly 1.
 */
namespace TropAndIon
{
    public enum TropType
    {
        Hopfield = 0,
        Saatamoinen
    }
}
