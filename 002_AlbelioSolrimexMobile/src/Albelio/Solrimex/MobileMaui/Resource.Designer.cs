#pragma warning disable 1591

namespace Albelio.Solrimex.MobileMaui
{
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{
		public Resource()
		{
		}
	}
}
