/*
 * Plain record of a screen name with one button's name and text.
 */
namespace MobileEconomist
{
	internal class ScreenPathItem
	{
		internal string ScreenName;
		internal string ButtonName;
		internal string ButtonText;
		public ScreenPathItem()
		{
		}
	}
}
