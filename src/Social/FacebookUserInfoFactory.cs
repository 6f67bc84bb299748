using System.Collections.Generic;
using Scripts.Social;

namespace Social
{
    /// <summary>
    /// Builds a user from a Facebook Graph user (id, first_name, last_name, picture.data.url); an
    /// app friend becomes a GameUserInfo so his game data can be filled in later.
    /// </summary>
    public class FacebookUserInfoFactory
    {
        public UserInfo CreateUserInfo(IDictionary<string, object> data, bool isAppFriend)
        {
            string uid = data.ContainsKey("id") ? data["id"].ToString() : "EmptyId";
            string firstName = data.ContainsKey("first_name") ? data["first_name"].ToString() : "EmptyFirstName";
            string lastName = data.ContainsKey("last_name") ? data["last_name"].ToString() : "EmptyLastName";
            string avatarUrl = string.Empty;

            var picture = data.ContainsKey("picture") ? data["picture"] as IDictionary<string, object> : null;
            var pictureData = picture != null && picture.ContainsKey("data") ? picture["data"] as IDictionary<string, object> : null;
            // A silhouette is Facebook's placeholder picture, so no avatar is taken from it.
            if (pictureData != null && pictureData.ContainsKey("url")
                && !(pictureData.ContainsKey("is_silhouette") && pictureData["is_silhouette"] is bool && (bool)pictureData["is_silhouette"]))
            {
                avatarUrl = pictureData["url"] as string;
            }

            if (isAppFriend)
            {
                return new GameUserInfo(uid, firstName, lastName, avatarUrl);
            }
            return new UserInfo(uid, firstName, lastName, avatarUrl);
        }
    }
}
