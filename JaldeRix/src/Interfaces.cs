/*
 * Enums shared across the program and the IFOV interface, whose members are all read-write
 * properties.
 */
namespace JaldeRix
{
    /// <summary>
    /// Each angle member's value equals its degrees, so casting Degrees60 to int gives 60;
    /// NotSupported is 0.
    /// </summary>
    public enum LensAngle { Degrees90 = 90, Degrees60 = 60, Degrees50 = 50, Degrees40 = 40, Degrees20 = 20, NotSupported = 0 };

    public enum MenuState { OPEN, CLOSED };

    public enum UnitOfMeasurement { METRE, YARD };

    public enum ValidationState { VALID, WARNING, INVALID };

    public interface IFOV
    {
        int XPosition { get; set; }
        int YPosition { get; set; }
        int MountingHeight { get; set; }
        int CommunicationsID { get; set; }
        bool IsMaster { get; set; }
        LensAngle LensAngle { get; set; }
        bool IsWarmingUp { get; set; }
        int FOVMaxCoverage { get; set; }
        int FOVTypicalCoverage { get; set; }
        int FOVMinCoverage { get; set; }
    }
}
