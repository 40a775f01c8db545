/// <summary>
/// The social networks a connection can belong to.
/// </summary>
public enum ConnectionType
{
	FACEBOOK,
	GOOGLEPLAY,
	KONGREGATE
}
