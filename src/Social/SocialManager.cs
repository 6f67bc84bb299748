/*
 * Shared access point for the current Facebook session and friends list, which SocialNetworkFB
 * assigns, plus the viewer id and network taken from GlobalParams debug settings.
 */
using Scripts.Social;
using Social.Friends;
using Social;

namespace Social
{
public class SocialManager : Singleton<SocialManager>
{
	public SocialNetworkFB SocialNetworkFB;
	public FriendsList friendsList;

	public string viewerId
	{
		get
		{
			return GlobalParams.DEBUG_PLAYER_ID;
		}
	}

	public GlobalParams.SocialNetwork network
	{
		get { return GlobalParams.DEBUG_SOCIAL_NETWORK; }
	}

	public string networkId
	{
		get
		{
			// Maps Dev to "dev" and FB to "fb"; any other network gives null.
			switch (network) {
				case GlobalParams.SocialNetwork.Dev:
					return "dev";
				case GlobalParams.SocialNetwork.FB:
					return "fb";
				default:
					return null;
			}
		}
	}
}
}
