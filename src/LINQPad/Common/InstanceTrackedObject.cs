namespace LINQPad
{
	/// <summary>
	/// Base of the long-lived language-service objects (programs, inputs, parse data), so they share
	/// one root type.
	/// </summary>
	public abstract class InstanceTrackedObject
	{
	}
}
