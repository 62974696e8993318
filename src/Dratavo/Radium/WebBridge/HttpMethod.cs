/*
 * HTTP verbs without explicit values, so GET is 0 and DELETE is 5.
 */
namespace Dratavo.Radium.WebBridge
{
	public enum HttpMethod
	{
		GET,
		POST,
		HEAD,
		OPTIONS,
		PUT,
		DELETE
	}
}
