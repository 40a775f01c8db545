/// <summary>
/// The social networks a connection can belong to, by the codes that SocialManager sends to the friends server.
/// </summary>
public enum ConnectionType
{
	FACEBOOK = 1,
	GOOGLEPLAY = 3,
	KONGREGATE = 4
}
