/// <summary>
/// Sends set_title with the given title and also keeps it in the public title field.
/// </summary>
public class SetTitle : GameNetworkPacket {
  public string title;

  public SetTitle(string title) : base("set_title") {
    AddField("title", title);
    this.title = title;
  }
}
