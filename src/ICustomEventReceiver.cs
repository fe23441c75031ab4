/*
 * Contract for receivers of named custom events carrying an origin point, with registration hooks.
 */
using UnityEngine;

public interface ICustomEventReceiver
{
	void CheckForIllegalCustomEvents();
	void ReceiveEvent(string customEventName, Vector3 originPoint);
	bool SubscribesToEvent(string customEventName);
	void RegisterReceiver();
	void UnregisterReceiver();
}
