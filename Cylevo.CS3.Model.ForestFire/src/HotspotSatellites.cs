/*
 * Byte-backed satellite identifiers: Aqua is 0, Terra 1 and Viirs 2, as stored in
 * Hotspot.SatelliteCode.
 */
namespace Cylevo.CS3.Model.ForestFire
{
    public enum HotspotSatellites : byte
    {
        Aqua,
        Terra,
        Viirs
    }
}
