/*
 * A TriggerZoneData subclass that adds and changes nothing.
 */
namespace WorldBuilder.Core.Components
{
	public class SnapFieldData : TriggerZoneData
	{
	}
}
