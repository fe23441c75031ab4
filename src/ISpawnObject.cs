/// <summary>
/// Contract for spawned objects that can be deactivated or discarded.
/// </summary>
interface ISpawnObject
{
	void Deactivate();
	void Discard();
}
