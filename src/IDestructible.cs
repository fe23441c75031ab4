/// <summary>
/// Contract for objects that a given unit may damage; TakeDamage returns a bool.
/// </summary>
interface IDestructible
{
	bool IsDamageableBy(Unit culpritUnit);
	bool TakeDamage(float damage, Unit culpritUnit);
}
