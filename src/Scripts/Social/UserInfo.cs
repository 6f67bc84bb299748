/*
 * Holds one social user's identity and avatar URL, fixed at construction; isAppFriend defaults to
 * false unless the caller passes true, as GameUserInfo does.
 */
namespace Scripts.Social {
public class UserInfo
{
	public UserInfo(string uid, string firstName, string lastName, string avatarUrl, bool isAppFriend = false)
	{
		this.uid = uid;
		this.firstName = firstName;
		this.lastName = lastName;
		this.avatarUrl = avatarUrl;
		this.isAppFriend = isAppFriend;
	}

	public string uid { get; private set;}
	public string firstName { get; private set; }
	public string lastName { get; private set; }
	public string avatarUrl { get; private set; }
	public bool isAppFriend { get; private set; }
}
}
