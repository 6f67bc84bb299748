/*
 * Sends clan_update with the clan's new name, type, icon, description, minimum level and minimum
 * morale. The same values stay readable through the new* properties once the packet is built.
 */
using LitJson;
using Data;

namespace Network.Packets
{
  class ClanUpdate : GameNetworkPacket
  {
    string _name;
    string _type;
    string _icon;
    string _description;
    int _minLevel;
    int _minMorale;
    /// <summary>
    /// The clan type goes out under "type", and the limits under min_level and min_morale.
    /// </summary>
    public ClanUpdate(string name, string clanType, string icon, string description, int minLevel, int minMorale) : base("clan_update")
    {
      AddField("name", name);
      AddField("type", clanType);
      AddField("icon", icon);
      AddField("description", description);
      AddField("min_level", minLevel);
      AddField("min_morale", minMorale);
      _name = name;
      _type = clanType;
      _icon = icon;
      _description = description;
      _minLevel = minLevel;
      _minMorale = minMorale;
    }

    public string newName
    {
      get { return _name;}
    }
    public string newType
    {
      get { return _type; }
    }
    public string newIcon
    {
      get { return _icon; }
    }
    public string newDescription
    {
      get { return _description; }
    }
    public int newMinLevel
    {
      get { return _minLevel; }
    }
    public int newMinMorale
    {
      get { return _minMorale; }
    }
  }
}
