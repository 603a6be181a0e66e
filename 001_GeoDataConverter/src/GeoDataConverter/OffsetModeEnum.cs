/*
 * Enumerates offset modes, starting from OFFSET_NONE at zero.
 */
namespace GeoDataConverter
{
    public enum OffsetModeEnum { OFFSET_NONE = 0, OFFSET_DISTANCE_ANGLE, OFFSET_INTERSECTION, OFFSET_STRAIGHT, OFFSET_LEFT, OFFSET_RIGHT }
}
