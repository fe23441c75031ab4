/// <summary>
/// Mini homing missile that inherits all of ProjectileMissile's behaviour unchanged.
/// </summary>
public class ProjectileMissileMini : ProjectileMissile {}
