namespace Clans
{
    /// <summary>
    /// A member's rank in a clan; on the wire "leader", "coleader" or "member" (see ClanRoleHelper).
    /// </summary>
    public enum ClanRole
    {
        Leader,
        Coleader,
        Member
    }
}
