/*
 * A tab container for the social hub with no behaviour beyond BaseTabContainer.
 */
using Kitty.UI.Tab;

namespace Kitty.Social
{
	public class SocialHubTabContainer : global::Kitty.UI.Tab.BaseTabContainer
	{
	}
}
