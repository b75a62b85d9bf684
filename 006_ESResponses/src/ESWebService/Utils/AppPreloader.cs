using System.Web.Hosting;
using ESObjects;
using EvviTix.ES.Managed;

namespace ESWebService.Utils
{
	/// <summary>
	/// The Preload body is empty, so calling it at process start does nothing.
	/// </summary>
	public class AppPreloader : IProcessHostPreloadClient
	{
		//IIS Process Model recycling - call a method to "preload" itself
		//Preload doesn't work in IIS, only in IIS-express
		//In IIS, this will run after every session start - so it is not a "single" start!
		//This gets called at the app start of IIS process model
		public void Preload(string[] parameters)
		{
		}	//empty, but used

	}
}
