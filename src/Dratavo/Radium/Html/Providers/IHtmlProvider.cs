/*
 * Contract for HTML providers; its only member, Initialize, starts the provider.
 */
namespace Dratavo.Radium.Html.Providers
{
	public interface IHtmlProvider
	{
		void Initialize();
		
	}
	
}
