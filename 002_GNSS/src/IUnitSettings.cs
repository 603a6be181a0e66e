/*
 * Exposes a caller's choice of system, linear unit, angular unit and confidence level as read-only
 * properties, one enum for each.
 */
using System;

namespace GNSS
{
    /// <summary>
    /// Unit settings handed in by the library's caller through Application.Units.
    /// </summary>
    public interface IUnitSettings
    {
        SystemType SystemType { get; }
        LinearUnit LinearUnit { get; }
        AngularUnit AngularUnit { get; }
        ConfidenceLevel ConfidenceLevel { get; }
    }

    /// <summary>
    /// Each enum numbers its members from 0 in declared order, so an unset field of one of these
    /// types reads as its first member.
    /// </summary>
    public enum SystemType
    {
        Geographic,
        Geocentric,
        Projected
    }

    public enum LinearUnit
    {
        Meters,
        Feet,
        SurveyFeet
    }

    public enum AngularUnit
    {
        DecimalDegrees,
        DegreesMinnutes,
        DegreesMinutesSeconds
    }

    public enum ConfidenceLevel
    {
        NinetyFivePercent,
        NinetyNinePercent
    }
}
