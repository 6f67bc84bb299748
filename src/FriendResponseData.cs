/// <summary>
/// A friend's village for a visit: the server's result ("ok" or an error code), and on "ok" the
/// friend's profile and objects.
/// </summary>
public class FriendResponseData : IResponseData
{
    public FriendResponseData(string result, ProfileData profile, ObjectData[] objects)
    {
        this.result = result;
        this.profile = profile;
        this.objects = objects;
    }

    public string result { get; private set; }

    public ProfileData profile { get; private set; }

    public ObjectData[] objects { get; private set; }
}
