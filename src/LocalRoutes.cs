/// <summary>
/// Local routes.
/// 	- If running locally, remove base route from request.
/// </summary>

public class LocalRoutes
{
	internal const string LOCAL_NORROZA	= "localhost/quickrecruit-dev/public/";
	internal const string LOCAL_PELRELOR = "localhost/";
	
	/// <summary>
	/// Prefixed to every route in Request.initialize.
	/// </summary>
	public const string BASE_URL = "https://service.example/";
}
