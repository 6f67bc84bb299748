/// <summary>
/// Counts clicks on the library item whose id equals value, one per matching click.
/// </summary>
public class MissionRequirementClickObject : MissionRequirement
{
	public const string TYPE_STR = "clickObject";
	
	public MissionRequirementClickObject(Attrs attrs) : base(attrs) {
	}
	
	public bool OnObjectClicked(string libraryItemId) {
		if(libraryItemId == value) {
			count++;
			return true;
		}
		return false;
	}	
}
