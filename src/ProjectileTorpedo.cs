/// <summary>
/// Torpedo projectile that uses the base Projectile behaviour without changes.
/// </summary>
public class ProjectileTorpedo : Projectile {}
